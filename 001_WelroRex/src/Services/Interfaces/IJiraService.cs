/*
 * Contract for turning a Feedback entity into an issue and testing connectivity.
 */
using System.Threading.Tasks;

namespace WelroRex.Services.Interfaces
{
    public interface IJiraService
    {
        Task<JiraCreateResult> CreateIssueAsync(Core.Entities.Feedback feedback);
        Task<bool> TestConnectionAsync();
    }
}
