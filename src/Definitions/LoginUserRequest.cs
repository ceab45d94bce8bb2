namespace GlassHopper.Definitions;


// Command to login
public class LoginUserRequest
{
    /// <summary>
    /// These are public fields rather than properties, and they start as empty strings, not null.
    /// </summary>
    public string Email = "";
    public string Password = "";
}
