/*
 * Error payload with an optional code and message, both nullable.
 */
namespace GlassHopper.Definitions.Apps;

public class ErrorInRequest
{
    public string? Code { get; set; }
    public string? Message { get; set; }
}
