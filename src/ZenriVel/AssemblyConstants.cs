/*
 * Holds compile-time publication, version and beta constants. Const values are inlined into the
 * code that uses them, so changing one needs that code rebuilt.
 */
using System;

// ReSharper disable InconsistentNaming

namespace ZenriVel
{

	internal static class AssemblyConstants
	{
		public const string FirstPublicationYear = "2022";

		public const string CurrentPublicationYear = "2023";

		public const int InstalledVersion = 59;

		/// <value> eg: "3.9.0.1", "4.0.7.1" "4.1.2.2 " </value>
		public const string Version = "6.2.0.16";

		public const bool IsBeta = false;

		public static readonly DateTime BetaStartDate = new DateTime(2022, 9, 1);
		public static readonly DateTime BetaEndDate = new DateTime(2022, 9, 30);
	}

}
