namespace jalrovex.Cloud.API.Client
{
    public class ResponseAPI
    {
        public EErrorType ErrorType { get; set; } = EErrorType.None;
    }
}
