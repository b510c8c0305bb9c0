namespace jalrovex.booked
{
    public interface msIBookedRequest
    {
        string Serialize();
    }
}
