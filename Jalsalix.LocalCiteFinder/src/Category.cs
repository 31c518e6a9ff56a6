namespace Jalsalix.LocalCiteFinder
{
    /// <summary>
    /// Unlike CiteCategory.CategoryType, this enum has no None member.
    /// </summary>
    public enum Category
    {
        /// <summary>
        /// Caselaw
        /// </summary>
        Caselaw,
        /// <summary>
        /// Statute
        /// </summary>
        Statute,
        /// <summary>
        /// Journal or Law Review
        /// </summary>
        JournalorLawReview,
        /// <summary>
        /// Adminstritive Code
        /// </summary>
        AdminCode,
        /// <summary>
        /// Court Rule
        /// </summary>
        CourtRule,
        /// <summary>
        /// Regulation
        /// </summary>
        Regulation
    }
}
