/*
 * JSON body for creating a project. Name is marked required; AssignedTeams comes from
 * configuration.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;


namespace Peldera.ScaAppClient
{
    public sealed class CreateProjectDto
    {
        [Required]
        public string Name { get; set; }

        public IReadOnlyCollection<string> AssignedTeams { get; set; }
    }
}
