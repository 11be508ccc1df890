/*
 * Read-only project model that Json.NET fills through the private constructor, matching id and
 * name by parameter name.
 */
using System;
using Newtonsoft.Json;


namespace Peldera.ScaAppClient
{
    public sealed class ProjectDto
    {
        public Guid Id { get; }

        public string Name { get; }


        [JsonConstructor]
        private ProjectDto(Guid id, string name)
        {
            Id = id;
            Name = name;
        }
    }
}
