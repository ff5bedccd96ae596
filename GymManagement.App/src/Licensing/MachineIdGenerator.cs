/*
 * Hashes the machine name joined with the user name using SHA-256 into 64 uppercase hex
 * characters; renaming either one changes the result.
 */
using System;
using System.Security.Cryptography;
using System.Text;

namespace GymManagement.App.Licensing;

public static class MachineIdGenerator
{
    public static string Generate()
    {
        var raw = Environment.MachineName + Environment.UserName;

        using var sha = SHA256.Create();
        var bytes = sha.ComputeHash(Encoding.UTF8.GetBytes(raw));
        return Convert.ToHexString(bytes);
    }
}
