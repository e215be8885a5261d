using System;
using System.Security.Cryptography;
using System.Text;
using Csla.Data;
using JALRATO.Database;
using JALRATO.Helper.Extension;

namespace JALRATO.Security
{
    /// <summary>Signing in without the cloud.</summary>
    public static class Login
    {
        /// <summary>The user's e-mail address while signed in offline (the sign-in then takes the connection "Local").</summary>
        public const string LocalUserEmail = "local@localuser.example";

        /// <summary>
        /// Signing in with a user name that is not an e-mail address, against the local SQLite copy of the data (offline):
        /// the operator the last online sign-in copied there (JALRATO.BO.PS OD, with a hash of the password that sign-in took).
        /// When the name is the operator's code and the password matches, <c>Csla.ApplicationContext.User</c> is authenticated
        /// ("Local") and <c>Ctx.UserInfo</c> holds the operator (UserCode, LanletecOd, Name, DefaultEntity, Email
        /// <see cref="LocalUserEmail"/>); otherwise nobody is signed in (the caller tells the user).
        /// </summary>
        public static void LoginToLocalSQlite(string pUserName, string pPassword)
        {
            Csla.ApplicationContext.User = null;
            using (var cn = SqliteProvider.GetConnection())
            using (var cm = cn.CreateSQLCommand())
            {
                cm.CommandText = "SELECT OD_CODE, NAME, DEFAULT_ENTITY, PASSWORD_HASH FROM pbs_OD WHERE OD_CODE = @OD_CODE COLLATE NOCASE";
                cm.AddWithValue("@OD_CODE", (pUserName ?? string.Empty).Trim());
                using (var dr = new SafeDataReader(cm.ExecuteReader()))
                {
                    if (!dr.Read() || !CheckPassword(pPassword, dr.GetString("PASSWORD_HASH"))) return;
                    var od = dr.GetString("OD_CODE").TrimEnd();
                    var info = Ctx.UserInfo.GetUserInfos();
                    info["UserCode"] = od;
                    info["LanletecOd"] = od;
                    info["Name"] = dr.GetString("NAME").TrimEnd();
                    info["DefaultEntity"] = dr.GetString("DEFAULT_ENTITY").TrimEnd();
                    info["Email"] = LocalUserEmail;
                    Csla.ApplicationContext.User = new Principal(new Identity(od, "Local", true));
                }
            }
        }

        /// <summary>A salted, stretched hash of the password ("pbkdf2$salt$hex": PBKDF2-SHA256 of the password, 100000 rounds), as the local copy keeps it.</summary>
        public static string HashPassword(string pPassword, string pSalt = null)
        {
            pSalt ??= Convert.ToHexString(RandomNumberGenerator.GetBytes(8)).ToLowerInvariant();
            var hex = Convert.ToHexString(Rfc2898DeriveBytes.Pbkdf2(Encoding.UTF8.GetBytes(pPassword ?? string.Empty), Encoding.UTF8.GetBytes(pSalt), 100000, HashAlgorithmName.SHA256, 32)).ToLowerInvariant();
            return "pbkdf2$" + pSalt + "$" + hex;
        }

        /// <summary>Whether the password is the one <paramref name="pHash"/> was made from (an empty hash matches none);
        /// a hash kept before ("sha256$salt$hex": SHA-256 of "salt:password") is still read.</summary>
        public static bool CheckPassword(string pPassword, string pHash)
        {
            var parts = (pHash ?? string.Empty).Split('$');
            if (parts.Length != 3 || pPassword == null) return false;
            if (parts[0] == "sha256") return parts[2] == Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(parts[1] + ":" + pPassword))).ToLowerInvariant();
            return parts[0] == "pbkdf2" && pHash == HashPassword(pPassword, parts[1]);
        }
    }
}
