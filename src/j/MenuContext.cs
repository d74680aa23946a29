using System;

namespace j
{
    /// <summary>
    /// A fresh account for each walk: nickname B(), password a(), e-mail A().
    /// </summary>
    public class MenuContext
    {
        private readonly string nickname;
        private readonly string password;

        public MenuContext()
        {
            System.Random random = new System.Random();
            nickname = "rc" + random.Next(100000, 1000000);
            password = "pw" + random.Next(100000, 1000000);
        }

        public string B()
        {
            return nickname;
        }

        public string a()
        {
            return password;
        }

        public string A()
        {
            return nickname + "@runcheck.test";
        }
    }
}
