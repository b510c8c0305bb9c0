/// <summary>
/// The account a calendar service signs in with; each appointment it reads carries it.
/// </summary>
public class msCredential
{
    public string Domain { get; set; } = "";
    public string Username { get; set; } = "";
    public string Email { get; set; } = "";
    public string Password { get; set; } = "";
}
