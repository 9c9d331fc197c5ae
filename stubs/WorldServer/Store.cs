// The world server's stand-in: the accounts (password hash, saved slots, profile) and the guilds,
// kept in one JSON file in the data folder (SELVANEX_SERVER_DATA, default ~/.selvanex-server).
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Text.Json;

namespace SelvaNexServer
{
    internal class AccountRec
    {
        public string Name { get; set; } = "";
        public string Salt { get; set; } = "";
        public string Hash { get; set; } = "";
        public string Profile { get; set; } = "";
        public Dictionary<int, string> Slots { get; set; } = new Dictionary<int, string>();
    }

    internal class MemberRec
    {
        public string Name { get; set; } = "";
        public int Role { get; set; }          // 0 member, 1 officer, 2 leader
    }

    internal class GuildRec
    {
        public string Name { get; set; } = "";
        public string Tag { get; set; } = "";
        public int ColA { get; set; }
        public int ColB { get; set; }
        public int Emblem { get; set; }
        public List<MemberRec> Members { get; set; } = new List<MemberRec>();
    }

    internal class Store
    {
        public Dictionary<string, AccountRec> Accounts { get; set; } = new Dictionary<string, AccountRec>();
        public List<GuildRec> Guilds { get; set; } = new List<GuildRec>();

        string path;

        public static string DefaultFolder()
        {
            string env = Environment.GetEnvironmentVariable("SELVANEX_SERVER_DATA");
            if (!string.IsNullOrEmpty(env)) return env;
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".selvanex-server");
        }

        public static Store Load(string folder)
        {
            Directory.CreateDirectory(folder);
            string p = Path.Combine(folder, "accounts.json");
            Store s = File.Exists(p) ? JsonSerializer.Deserialize<Store>(File.ReadAllText(p)) : new Store();
            s.path = p;
            return s;
        }

        /// <summary>Writes the whole file (through a temporary one, so a crash never leaves half of it).</summary>
        public void Save()
        {
            string tmp = path + ".tmp";
            File.WriteAllText(tmp, JsonSerializer.Serialize(this, new JsonSerializerOptions { WriteIndented = true }));
            File.Move(tmp, path, true);
        }

        static string HashOf(string pass, string salt) =>
            Convert.ToBase64String(Rfc2898DeriveBytes.Pbkdf2(pass, Convert.FromBase64String(salt), 50000, HashAlgorithmName.SHA256, 32));

        /// <summary>Signs in or registers; returns the account, or null with the reason in err.</summary>
        public AccountRec SignIn(string user, string pass, bool register, out string err)
        {
            err = null;
            string key = user.Trim().ToLowerInvariant();
            Accounts.TryGetValue(key, out AccountRec a);
            if (register)
            {
                if (a != null) { err = "Esse usuário já existe."; return null; }
                string salt = Convert.ToBase64String(RandomNumberGenerator.GetBytes(16));
                a = new AccountRec { Name = user.Trim(), Salt = salt, Hash = HashOf(pass, salt) };
                Accounts[key] = a;
                Save();
                return a;
            }
            if (a == null || !CryptographicOperations.FixedTimeEquals(
                    Convert.FromBase64String(a.Hash), Convert.FromBase64String(HashOf(pass, a.Salt))))
            {
                err = "Usuário ou senha incorretos.";
                return null;
            }
            return a;
        }

        public GuildRec GuildOf(string charName)
        {
            foreach (GuildRec g in Guilds)
                if (g.Members.Exists(m => Same(m.Name, charName))) return g;
            return null;
        }

        public GuildRec GuildNamed(string name) => Guilds.Find(g => Same(g.Name, name));

        public static bool Same(string a, string b) => string.Equals(a, b, StringComparison.OrdinalIgnoreCase);
    }
}
