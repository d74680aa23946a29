/*
 * Asks the server to create a group, sending the name as Base64 of its UTF-8 bytes, and reads back
 * the new group id. A group-exists error is turned into success with GroupExists set.
 */
using System;
using System.Text;
using Core;
using i;
using Startup;

namespace Client
{
    public class CreateGroupRequest : GhostData
    {
        public int GroupId;

        public bool GroupExists;

        public CreateGroupRequest(SceneState l, string m) : base(l, "creategroup")
        {
            string s = Convert.ToBase64String(Encoding.UTF8.GetBytes(m));
            AddParameter("groupname", s);
        }

        public override bool ParseResponse()
        {
            if (HasError())
            {
                Logger.LogVerbose("error: " + GetErrorCode());
                if (GetErrorCode() == GhostData.ErrorCodes.ERROR_GROUP_EXISTS)
                {
                    Logger.LogVerbose("set group exists");
                    GroupExists = true;
                    SetErrorCode(GhostData.ErrorCodes.ERROR_OK);
                    return true;
                }

                return false;
            }

            // Reads result "0" into GroupId. On the group-exists path this line is not reached, so
            // GroupId stays 0.
            GetResult("0", out GroupId);
            return true;
        }
    }
}
