using System.Collections.Generic;
/// <summary>
/// Class for container to contain a list of users and some useful functions.
/// </summary>

public class HA_User_Container
{
    /// <summary>
    /// Starts empty rather than null, so AddOrReplaceByID can add to it straight away; the null
    /// checks in the finders only matter if a caller assigns null.
    /// </summary>
    public List<HA_User> hA_Users = new List<HA_User>();

    // No database, no serverside delta. So we set the state to saved.
    private void SetSaved()
    {
        foreach (HA_User u in hA_Users)
        {
            u.SetSaved();
        }
    }

    /// <summary>
    /// Find an user in user collection by email-adress.
    /// </summary>
    /// <param name="aUserEmail">user's email adress</param>
    /// <returns>null : no user found. Else : Reference to user indide the user collection</returns>
    public HA_User  FindUserByEmail(string aUserEmail)
    {
        // The search key is trimmed and lower-cased but stored emails are compared as they are, so
        // a stored address only matches if it was kept in that form. A null email throws here.
        aUserEmail = aUserEmail.Trim().ToLower();
        if (hA_Users != null && hA_Users.Count > 0)
        {
            foreach (HA_User u in hA_Users)
            {
                if (u.userEmail == aUserEmail)
                {
                    return u;
                }

            }
        }
        return null;
    }

    /// <summary>
    /// Find an user in user collection by ID
    /// </summary>
    /// <param name="aUserID">User ID</param>
    /// <returns>null : no user found. Else : Reference to user indide the user collection</returns>
    public HA_User FindUserByID(HA_DataID aUserID)
    {
        if (aUserID == null)
            return null;

        if (hA_Users != null && hA_Users.Count > 0)
        {
            foreach (HA_User u in hA_Users)
            {
                if (u.userID == aUserID)
                {
                    return u;
                }

            }
        }
        return null;
    }

    /// <summary>
    /// Add user to list. If user with same ID is allready part of list , it will replaced the old one.
    /// </summary>
    /// <param name="u">User to add/replace</param>
    public void AddOrReplaceByID (HA_User u)
    {
        if (u == null)
            return;

        // Removing every entry with the same ID before adding keeps at most one user per ID; the
        // replacement goes to the end of the list.
        hA_Users.RemoveAll(userInList => u.userID == userInList.userID);
        hA_Users.Add(u);
    }

} // Class end
