namespace Ixlano.Service.DataBase.Message
{
    /// <summary>
    /// Status of a CONVERTER_DOC row. Values between ConvertQStatus and ConvertEnd mean the
    /// document is being converted; the values after ConvertEnd are errors.
    /// </summary>
    public enum StatusCodeType
    {
        ConvertQStatus = 0,
        ConvertPageStart,
        ConvertPDFStart,
        ConvertXLSStart,
        ConvertEnd,
        ConvertDocError,
        ConvertPageError,
        ConvertXLSError,
        ConvertStatusError
    }
}
