/*
 * Reasons a CSV list import can fail, which CsvImportAction maps to response content types.
 */
namespace jp.co.belnoria.impl.ios.checker
{
    public enum ImportError
    {
        NotFound,
        NoHeader,
        DuplicateHeader,
        Count,
        DuplicateKey,
        InvalidFormat,
        InvalidEnum,
        InvalidHeader,
    }
}
