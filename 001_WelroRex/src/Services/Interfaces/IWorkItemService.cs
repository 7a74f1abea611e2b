/*
 * Holds the outcome of creating an issue: a success flag, key, address or error text.
 */
namespace WelroRex.Services.Interfaces;

/// <summary>
/// Jira/ticket işlem sonucu
/// </summary>
public class JiraCreateResult
{
    public bool Success { get; set; }
    public string IssueKey { get; set; }
    public string IssueUrl { get; set; }
    public string ErrorMessage { get; set; }
}
