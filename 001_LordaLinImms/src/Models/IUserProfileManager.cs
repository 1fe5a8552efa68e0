/*
 * Manages user profiles kept under Path: lists them, creates one by name, deletes one by Guid with
 * a success flag, and reloads the set.
 */
using System;
using System.Collections.Generic;

namespace LordaLin.Imms.Models
{
    public interface IUserProfileManager
    {
        string Path { get; }
        IEnumerable<UserProfile> Profiles { get; }
        UserProfile NewProfile(string name);
        bool DeleteProfile(Guid id);
        void ReloadProfiles();
    }
}
