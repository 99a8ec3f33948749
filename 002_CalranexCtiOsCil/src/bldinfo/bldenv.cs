namespace bldinfo {
	internal class bldenv {
		public const string GEO_COMPNAME =		"Calranex Systems, Inc.";
		public const string GEO_COPYRIGHT =		"Copyright © 1994 - 2007 Calranex Systems, Inc.";
		public const string ICR_BUILDNUMBER =	"09042";
		public const string ICR_COPYRIGHT =		"Copyright © 1994 - 2007 Calranex Systems, Inc.";
		/// <summary>
		/// Holds major, minor, build number and maintenance release in that order, matching the
		/// separate constants here; none of these strings is computed from another, so they must be
		/// edited together.
		/// </summary>
		public const string ICR_FILEVERSTR =	"7,1,09042,5";
		/// <summary>
		/// Has the same four parts with dots, the form version attributes parse.
		/// </summary>
		public const string ICR_FILEVERSTR_NET = "7.1.09042.5";
		public const string ICR_FULLSTRING =	"Calranex CTI Products Family Release 7.1, Build 09042";
		public const string ICR_PRODVERSTR =	"Calranex CTI Products Family 7.1.09042";
		public const string ICR_RELEASE =		"Calranex CTI Products Family 7.1";
		public const string ICR_RELNUM_ES =		"0";
		public const string ICR_RELNUM_MAINT =	"5";
		public const string ICR_RELNUM_MAJOR =	"7";
		public const string ICR_RELNUM_MINOR =	"1";
		public const string ICR_RELNUM_SR =		"0";
		public const string ICR_VERSTR =		"Calranex CTI Products Family 7.1.09042";
	}
}
