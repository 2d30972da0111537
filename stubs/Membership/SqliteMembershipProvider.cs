// Stand-in for the SQL Server membership database, which these machines cannot run:
// a membership provider that keeps users in SQLite through Mono's own Mono.Data.Sqlite.
using System;
using System.Collections.Specialized;
using System.Configuration;
using System.Data.Common;
using System.Security.Cryptography;
using System.Web.Security;

namespace TestEzAPI.Stubs
{
    public class SqliteMembershipProvider : MembershipProvider
    {
        private ConnectionStringSettings settings;
        private int minRequiredPasswordLength;

        public override void Initialize(string name, NameValueCollection config)
        {
            settings = ConfigurationManager.ConnectionStrings[config["connectionStringName"]];
            // Without minRequiredPasswordLength this stub defaults to 6, whereas
            // SqlMembershipProvider defaults to 7.
            minRequiredPasswordLength = int.Parse(config["minRequiredPasswordLength"] ?? "6");
            base.Initialize(name, config);
            Execute("CREATE TABLE IF NOT EXISTS Users (UserName TEXT PRIMARY KEY COLLATE NOCASE, Email TEXT, Salt TEXT, Hash TEXT, Created TEXT)");
        }

        private DbCommand Command(DbConnection connection, string sql, params object[] values)
        {
            DbCommand command = connection.CreateCommand();
            command.CommandText = sql;
            for (int i = 0; i < values.Length; i++)
            {
                DbParameter parameter = command.CreateParameter();
                parameter.ParameterName = "@p" + i;
                parameter.Value = values[i] ?? DBNull.Value;
                command.Parameters.Add(parameter);
            }
            return command;
        }

        private DbConnection Open()
        {
            DbConnection connection = DbProviderFactories.GetFactory(settings.ProviderName).CreateConnection();
            connection.ConnectionString = settings.ConnectionString;
            connection.Open();
            return connection;
        }

        private int Execute(string sql, params object[] values)
        {
            using (DbConnection connection = Open())
                return Command(connection, sql, values).ExecuteNonQuery();
        }

        private static string Hash(string password, string salt)
        {
            using (var pbkdf2 = new Rfc2898DeriveBytes(password, Convert.FromBase64String(salt), 10000))
                return Convert.ToBase64String(pbkdf2.GetBytes(32));
        }

        private static string NewSalt()
        {
            byte[] salt = new byte[16];
            using (var random = RandomNumberGenerator.Create()) random.GetBytes(salt);
            return Convert.ToBase64String(salt);
        }

        public override MembershipUser CreateUser(string username, string password, string email, string passwordQuestion, string passwordAnswer, bool isApproved, object providerUserKey, out MembershipCreateStatus status)
        {
            // Only password length and a taken name are checked; unlike SqlMembershipProvider, the
            // question, answer, isApproved and providerUserKey are ignored and e-mail uniqueness
            // is not enforced.
            if (password == null || password.Length < minRequiredPasswordLength)
                status = MembershipCreateStatus.InvalidPassword;
            else if (GetUser(username, false) != null)
                status = MembershipCreateStatus.DuplicateUserName;
            else
            {
                string salt = NewSalt();
                Execute("INSERT INTO Users (UserName, Email, Salt, Hash, Created) VALUES (@p0, @p1, @p2, @p3, @p4)",
                    username, email, salt, Hash(password, salt), DateTime.UtcNow.ToString("o"));
                status = MembershipCreateStatus.Success;
                return GetUser(username, false);
            }
            return null;
        }

        public override bool ValidateUser(string username, string password)
        {
            // Failed attempts are never counted and no account is locked, unlike
            // SqlMembershipProvider, which locks a user after too many bad passwords.
            using (DbConnection connection = Open())
            using (DbDataReader reader = Command(connection, "SELECT Salt, Hash FROM Users WHERE UserName = @p0", username).ExecuteReader())
                return reader.Read() && password != null && Hash(password, reader.GetString(0)) == reader.GetString(1);
        }

        public override bool ChangePassword(string username, string oldPassword, string newPassword)
        {
            if (!ValidateUser(username, oldPassword) || newPassword == null || newPassword.Length < minRequiredPasswordLength)
                return false;
            string salt = NewSalt();
            return Execute("UPDATE Users SET Salt = @p0, Hash = @p1 WHERE UserName = @p2", salt, Hash(newPassword, salt), username) == 1;
        }

        public override MembershipUser GetUser(string username, bool userIsOnline)
        {
            using (DbConnection connection = Open())
            using (DbDataReader reader = Command(connection, "SELECT UserName, Email, Created FROM Users WHERE UserName = @p0", username).ExecuteReader())
            {
                if (!reader.Read()) return null;
                DateTime created = DateTime.Parse(reader.GetString(2)).ToUniversalTime();
                // userIsOnline is ignored and every date is the creation time;
                // SqlMembershipProvider stores these dates and updates last activity when
                // userIsOnline is true.
                return new MembershipUser(Name, reader.GetString(0), reader.GetString(0), reader.IsDBNull(1) ? null : reader.GetString(1),
                    null, null, true, false, created, created, created, created, DateTime.MinValue);
            }
        }

        public override bool EnablePasswordRetrieval { get { return false; } }
        public override bool EnablePasswordReset { get { return false; } }
        public override bool RequiresQuestionAndAnswer { get { return false; } }
        public override bool RequiresUniqueEmail { get { return false; } }
        public override int MinRequiredPasswordLength { get { return minRequiredPasswordLength; } }
        /// <summary>
        /// Always 0, where SqlMembershipProvider defaults to 1.
        /// </summary>
        public override int MinRequiredNonAlphanumericCharacters { get { return 0; } }
        public override string PasswordStrengthRegularExpression { get { return ""; } }
        public override MembershipPasswordFormat PasswordFormat { get { return MembershipPasswordFormat.Hashed; } }
        public override int MaxInvalidPasswordAttempts { get { throw new NotSupportedException(); } }
        public override int PasswordAttemptWindow { get { throw new NotSupportedException(); } }
        public override string ApplicationName { get { throw new NotSupportedException(); } set { throw new NotSupportedException(); } }
        public override bool ChangePasswordQuestionAndAnswer(string username, string password, string newPasswordQuestion, string newPasswordAnswer) { throw new NotSupportedException(); }
        public override bool DeleteUser(string username, bool deleteAllRelatedData) { throw new NotSupportedException(); }
        public override MembershipUserCollection FindUsersByEmail(string emailToMatch, int pageIndex, int pageSize, out int totalRecords) { throw new NotSupportedException(); }
        public override MembershipUserCollection FindUsersByName(string usernameToMatch, int pageIndex, int pageSize, out int totalRecords) { throw new NotSupportedException(); }
        public override MembershipUserCollection GetAllUsers(int pageIndex, int pageSize, out int totalRecords) { throw new NotSupportedException(); }
        public override int GetNumberOfUsersOnline() { throw new NotSupportedException(); }
        public override string GetPassword(string username, string answer) { throw new NotSupportedException(); }
        public override MembershipUser GetUser(object providerUserKey, bool userIsOnline) { throw new NotSupportedException(); }
        public override string GetUserNameByEmail(string email) { throw new NotSupportedException(); }
        public override string ResetPassword(string username, string answer) { throw new NotSupportedException(); }
        public override bool UnlockUser(string userName) { throw new NotSupportedException(); }
        public override void UpdateUser(MembershipUser user) { throw new NotSupportedException(); }
    }
}
