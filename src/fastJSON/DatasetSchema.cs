/*
 * Plain data holder pairing a Name with a list of Info strings.
 */
using System.Collections.Generic;

namespace fastJSON
{
    public sealed class DatasetSchema
    {
        public List<string> Info;
        public string Name;
    }
}
