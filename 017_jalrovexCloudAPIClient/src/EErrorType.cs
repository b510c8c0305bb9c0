/*
 * Error kinds; implicit numbering makes Unauthorized, not None, the default value.
 */
namespace jalrovex.Cloud.API.Client
{
    public enum EErrorType
    {
        Unauthorized,Unknown, None
    }
}
