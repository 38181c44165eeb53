using System;
using System.Security.Cryptography;
using System.Text;

namespace AlreNor.Services.DevTools
{
    public static class Encryption
    {
        /// <summary>
        /// Lower-case hex SHA-256 of "amount:timestamp", which the backend checks.
        /// </summary>
        public static string Encrypt(int amount, long timestamp)
        {
            return Convert.ToHexStringLower(SHA256.HashData(Encoding.UTF8.GetBytes(amount + ":" + timestamp)));
        }
    }
}
