/*
 * Project lookup by name, which returns null when nothing is found, and project creation with
 * assigned teams; both return the project id.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;


namespace Peldera.ScaAppClient
{
    public interface IProjectManagementServiceClient
    {
        Task<Guid?> GetProjectIdAsync(string projectName);

        Task<Guid> CreateProjectAsync(string projectName, IReadOnlyCollection<string> assignedTeams);
    }
}
