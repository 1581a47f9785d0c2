// Stand-in for the kiosk's back-end server: the account calls (api/Account/*) and the bearer
// tokens every other call needs. The code a real server sends by SMS is written to the log
// (the console when run as a program).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json.Linq;

namespace RenvoVelGateway
{
    public partial class Gateway
    {
        const int MaxCodeTries = 3;

        sealed class PendingDevice
        {
            public string Code;
            public int Tries;
        }

        readonly Dictionary<string, PendingDevice> pendingDevices = new Dictionary<string, PendingDevice>();
        readonly Dictionary<string, string> deviceTokens = new Dictionary<string, string>();
        readonly Dictionary<string, string> accessTokens = new Dictionary<string, string>();
        readonly Dictionary<string, string> users = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        readonly Random random = new Random();

        /// <summary>The code last sent to this phone number and not used yet (what its SMS inbox shows), or null.</summary>
        public string PendingCode(string phoneNumber)
        {
            lock (Sync)
            {
                return pendingDevices.TryGetValue(phoneNumber ?? "", out var pending) ? pending.Code : null;
            }
        }

        [Area]
        void AccountArea()
        {
            Map("POST", "api/Account/RequestRegisterDevice", Scope.Root, c =>
            {
                string phone = (string)c.Json["PhoneNumber"];
                if (string.IsNullOrWhiteSpace(phone) || !phone.All(char.IsDigit))
                {
                    throw new Failure(400, Message("Invalid member"));
                }
                string code = random.Next(0, 1000000).ToString("D6");
                pendingDevices[phone] = new PendingDevice { Code = code };
                Log("SMS to " + phone + ": your RenvoVel code is " + code);
                return new JObject(new JProperty("Status", "ok"));
            }, anonymous: true);

            Map("POST", "api/Account/RegisterDevice", Scope.Root, c =>
            {
                string phone = (string)c.Json["PhoneNumber"] ?? "";
                string code = (string)c.Json["Code"];
                if (!pendingDevices.TryGetValue(phone, out var pending))
                {
                    throw new Failure(400, Message("Invalid member"));
                }
                if (pending.Code != code?.Trim())
                {
                    if (++pending.Tries >= MaxCodeTries)
                    {
                        pendingDevices.Remove(phone);
                        throw new Failure(400, Message("No more available tries"));
                    }
                    throw new Failure(400, Message("Invalid code"));
                }
                pendingDevices.Remove(phone);
                string token = NewToken();
                deviceTokens[token] = phone;
                return new JObject(new JProperty("Token", token));
            }, anonymous: true);

            Map("POST", "api/Account/ObtainLocalAccessTokenJWT", Scope.Root, c =>
            {
                string token = (string)c.Json["Token"] ?? "";
                if (!deviceTokens.TryGetValue(token, out var phone))
                {
                    throw new Failure(400, new JObject(new JProperty("error", "invalid_grant"), new JProperty("error_description", "The device token is not valid.")));
                }
                string access = NewToken();
                accessTokens[access] = phone;
                return new JObject(new JProperty("access_token", access), new JProperty("token_type", "bearer"), new JProperty("userName", phone));
            }, anonymous: true);

            Map("POST", "api/Account/Register", Scope.Root, c =>
            {
                var body = c.Json;
                string email = (string)body["Email"], password = (string)body["Password"];
                string problem = string.IsNullOrWhiteSpace(email) || !email.Contains("@") ? "The Email field is not a valid e-mail address."
                    : users.ContainsKey(email) ? "Name " + email + " is already taken."
                    : !string.Equals(email, (string)body["ConfirmEmail"], StringComparison.OrdinalIgnoreCase) ? "The email and confirmation email do not match."
                    : password == null || password.Length < 6 ? "The Password must be at least 6 characters long."
                    : password != (string)body["ConfirmPassword"] ? "The password and confirmation password do not match." : null;
                if (problem != null)
                {
                    // The client shows the first message of modelState (KioskServer.Register).
                    throw new Failure(400, new JObject(new JProperty("message", "The request is invalid."), new JProperty("modelState", new JObject(new JProperty("model", new JArray(problem))))));
                }
                using (var sha = SHA256.Create())
                {
                    users[email] = Convert.ToBase64String(sha.ComputeHash(Encoding.UTF8.GetBytes(password)));
                }
                return null;
            }, anonymous: true);
        }

        /// <summary>The error body LoginViewModel.ShowError reads: {"message": ...}.</summary>
        static JObject Message(string message) => new JObject(new JProperty("message", message));

        static string NewToken()
        {
            var bytes = new byte[32];
            using (var rng = RandomNumberGenerator.Create())
            {
                rng.GetBytes(bytes);
            }
            return Convert.ToBase64String(bytes).TrimEnd('=').Replace('+', '-').Replace('/', '_');
        }
    }
}
