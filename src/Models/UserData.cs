/*
 * Plain serializable record of a username and its authentication id.
 */
using Models;
using UnityEngine;

namespace Models
{
    [System.Serializable]
    public class UserData
    {
        public string username;
        public string userAuthId;
    }
}
