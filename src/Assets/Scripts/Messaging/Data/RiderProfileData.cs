/*
 * A serializable carrier with public fields only: identity, sex, rider and bike weight, FTP,
 * country, avatar address and training file path.
 */
using System;

namespace Assets.Scripts.Messaging.Data
{
    /// <summary>
    /// The rider added with <c>add_rider</c>.
    /// </summary>
    [Serializable]
    public class RiderProfileData
    {
        public int ID;
        public string name;
        public int sex;
        public float weight;
        public float bikeWeight;
        public float ftp;
        public string country;
        public string avatarURL;
        public string mainTrainingFilePath;
    }
}
