/*
 * Int-sized enums stored in the Pack=1 native image structs of BiometricSdkApi.
 */
namespace Dratavex.Biometric
{
    public enum BiometricModality
    {
        Unknown = 0
    }

    public enum BiometricDeviceType
    {
        Unknown = 0
    }

    /// <summary>
    /// Encoding of an image buffer: RAW is one grey byte per pixel, row by row; BITMAP is a BMP file.
    /// </summary>
    public enum VImageFormat
    {
        RAW = 0,
        BITMAP = 1
    }

    public enum Compression
    {
        DEFAULT = 0
    }

    public enum BiometricTemplateFormat
    {
    }
}
