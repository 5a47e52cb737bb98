/*
 * Gives display names for features, parallel to the identifiers in LicenseFeatures. Many share a
 * value there, but several differ in text, such as Navigate, the QC variants and LIDAR_ADJ, and
 * the extra UAV, GO! and LV variants exist only here. Values contain spaces and punctuation and
 * are compared as exact strings. Because they are const, they are copied into calling assemblies
 * at compile time, so changing one means rebuilding those assemblies.
 */
namespace Obnofen.SoftwareLicenseUtility
{
    public class MarketingFeatures
    {
        public const string Navigate = "MMS_GNSS-Inertial";
        public const string UAV_Navigate = "UAV GNSS-Inertial";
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
        public const string Single_QC = "MMS_GNSS-Inertial_QC";
        public const string Smart_QC = "SmartBase_QC";
        public const string PPRTX_QC = "PP-RTX_QC";
        public const string UAV_LIDAR_BSITE = "UAV LIDAR_BSITE";
        public const string UAV_LIDAR_ADJ = "UAV LIDAR_ADJ";
        public const string UAV_Lite_Navigate = "UAV Lite GNSS-Inertial";
        public const string GO_Navigate = "GO! GNSS-Inertial";
        public const string GO_PP_RTX = "GO! PP-RTX";
        public const string LV_LIDAR_BSITE = "LV LIDAR_BSITE";
        public const string UAV_PP_RTX = "UAV PP-RTX";
        public const string LIDAR_ADJ = "LIDAR_BS_ADJ";
        public const string LV_LIDAR_ADJ = "LV LIDAR_BS_ADJ";
    }
}
