namespace GlassHopper.Definitions.Apps.Users;

/// <summary>
/// The tokens are set only on success. ErrorMessage has no initializer, so it stays null until
/// assigned.
/// </summary>
public class LoginResponseDto
{
    /// <summary>
    /// Gets or sets a value indicating whether the login attempt was successful.
    /// </summary>
    public bool IsSuccess { get; set; }

    /// <summary>
    /// Gets or sets the ID of the user that logged in.
    /// </summary>
    public Guid UserId { get; set; }

    /// <summary>
    /// Gets or sets the access token.
    /// </summary>
    public string? AccessToken { get; set; }

    /// <summary>
    /// Gets or sets the refresh token used to generate new acccess tokens.
    /// </summary>
    public string? RefreshToken { get; set; }

    /// <summary>
    /// Gets or sets the error message in case of failure.
    /// </summary>
    public string ErrorMessage { get; set; }
}
