namespace Obnofen.SoftwareLicenseUtility
{
    /// <summary>
    /// Defines license feature string constants used to identify requested features in license validation.
    /// </summary>
    public class LicenseFeatures
    {
        /// <summary>
        /// Constant for Navigate Mode feature. Returns "Navigate" identifier used in license checks.
        /// </summary>
        public const string Navigate = "Navigate";
        /// <summary>
        /// Values are matched exactly as written, and some differ from their constant names: PP_RTX
        /// is "PP-RTX" and GNSS_Only is "GNSS".
        /// </summary>
        public const string SAR = "SAR";
        public const string SmartBase = "SmartBase";
        public const string POSEO = "POSEO";
        public const string POSPC = "POSPC";
        public const string RapidOrtho = "RapidOrtho";
        public const string CalQC_ATG = "CalQC_ATG";
        public const string CalQC_STG = "CalQC_STG";
        public const string CalQC_Oblique = "CalQC_Oblique";
        public const string CalQC = "CalQC";
        public const string DSSImageProcessing = "DSSImageProcessing";
        public const string PP_RTX = "PP-RTX";
        public const string GNSS_Only = "GNSS";
        public const string TIMMS = "TIMMS";
        public const string Single_QC = "SINGLE_QC";
        public const string Smart_QC = "SMART_QC";
        public const string PPRTX_QC = "PPRTX_QC";
        public const string LIDAR_BSITE = "LIDAR_BSITE";
        public const string LIDAR_ADJ = "LIDAR_ADJ";
        public const string RINEX_ROVER = "RINEX_ROVER";
        public const string DGaaS = "DGaaS";
    }
}
