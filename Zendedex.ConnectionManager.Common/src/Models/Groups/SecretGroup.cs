/*
 * Abstract base for named groups of secrets. Each subclass fixes its group type through the
 * constructor, and Secrets stays null until it is assigned.
 */
using System.Collections.Generic;

namespace Zendedex.ConnectionManager.Common.Models.Groups
{
    public abstract class SecretGroup
    {
        public SecretGroup(SecretGroupType groupType)
        {
            Type = groupType;
        }

        public SecretGroupType Type { get; private set; }
        public string Id { get; set; }
        public string Name { get; set; }
        public List<Secret> Secrets { get; set; }
    }
}
