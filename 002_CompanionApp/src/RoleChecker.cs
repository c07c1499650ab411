/*
 * Asks a remote sign-in service for a user's id, role and tenant. GetUserGuid and SignIn post the
 * same JSON-serialized RequestBody and differ only in the endpoint path. DoQuery turns the JSON
 * reply into a UserGuidResult, or into null when the call fails. The base address is fixed per
 * instance, and SharedConstants.Production picks between two built-in addresses when no override
 * is set. RequestBody reads the OS and app versions from the app itself, so callers supply only
 * the tokens and IP address.
 */
using System;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace CompanionApp
{
    public class RoleChecker
    {
        /// <summary>
        /// Unknown covers any role string other than student or teacher, in any letter case.
        /// </summary>
        public enum Role
        {
            Student,
            Teacher,
            Unknown
        }
        /// <summary>
        /// Newtonsoft serializes this as is, so these property names are the JSON keys the service
        /// receives; the private setters do not stop them being written.
        /// </summary>
        public class RequestBody
        {
            public string identityToken { get; private set; }
            public string accessToken { get; private set; }
            public string ipAddress { get; private set; }
            public string osVersion { get; private set; }
            public string applicationVersion { get; private set; }

            public RequestBody(string inIdentityToken, string inAccessToken, string inIpAddress)
            {
                identityToken = inIdentityToken;
                accessToken = inAccessToken;
                ipAddress = inIpAddress;
                // Both version values are read at construction, so the app and its platform must
                // already be available when a body is built.
                osVersion = CompanionApp.Get().Platform.GetOSVersion();
                applicationVersion = CompanionApp.Get().Version;
            }
        }

        public class UserGuidResult
        {
            public string UserGuid { get; private set; }
            public Role UserRole { get; private set; }
            public string TenantId { get; private set; }
            /// <summary>
            /// Wraps the id in an object with a single guid field, so an id of abc gives
            /// {"guid":"abc"}.
            /// </summary>
            public string RequestJson
            {
                get
                {
                    PacketJson packetJson = new PacketJson(UserGuid);
                    return JsonConvert.SerializeObject(packetJson);
                }
            }

            public UserGuidResult(string guid, Role role, string tenantId)
            {
                UserGuid = guid;
                UserRole = role;
                TenantId = tenantId;
            }

            class PacketJson
            {
                public string guid;

                public PacketJson(string inGuid)
                {
                    guid = inGuid;
                }
            }
        }
        /// <summary>
        /// Field defaults apply to keys missing from the reply: a reply without isValid counts as
        /// valid, and a missing guid, role or tenant becomes an empty string.
        /// </summary>
        class GetUserGuidResponse
        {
#pragma warning disable CS0649 // This warning needs to be disabled as Newtonsoft will be used to serialize
            public string guid = "";
            public string role = "";
            public string tenant = "";
            public bool isValid = true;
#pragma warning restore CS0649
        }

        // COMPANION_SIGNIN_URL points the sign-in service at another address, such as a test one.
        private readonly string sMUTSUrl = Environment.GetEnvironmentVariable("COMPANION_SIGNIN_URL") ??
            (SharedConstants.Production ? "https://login.minecrafteduservices.com/ " : "https://login.staging.minecrafteduservices.com/");


        private Role StringToRole(string str)
        {
            // Lower-casing first means Teacher and TEACHER both map to Role.Teacher.
            str = str.ToLower();
            switch (str)
            {
                case "student":
                    return Role.Student;
                case "teacher":
                    return Role.Teacher;
                default:
                    return Role.Unknown;
            }
        }


        public async Task<UserGuidResult> GetUserGuid(RequestBody reqBody)
        {
            return await DoQuery(reqBody, "getuserguid");
        }

        public async Task<UserGuidResult> SignIn(RequestBody reqBody)
        {
            return await DoQuery(reqBody, "cmsignin");
        }


        /// <summary>
        /// Each call builds and disposes its own HttpClient, and the endpoint path is resolved
        /// against the base address.
        /// </summary>
        private async Task<UserGuidResult> DoQuery(RequestBody reqBody, string requestUri)
        {
            using (HttpClient client = CompanionApp.Get().CreateHttpClient())
            {
                string mediaType = "application/json";
                client.BaseAddress = new Uri(sMUTSUrl);
                client.DefaultRequestHeaders.Accept.Add(new System.Net.Http.Headers.MediaTypeWithQualityHeaderValue(mediaType));

                string jsonBody = JsonConvert.SerializeObject(reqBody);
                HttpResponseMessage response;
                try
                {
                    // Any exception while sending yields null instead of propagating. This is the
                    // same result as a failed status code or a reply with isValid false, so
                    // callers cannot tell the three cases apart.
                    response = await client.PostAsync(requestUri, new StringContent(jsonBody, Encoding.UTF8, mediaType));
                }
                catch (Exception)
                {
                    return null;
                }

                if (!response.IsSuccessStatusCode)
                {
                    return null;
                }

                string jsonResponse = await response.Content.ReadAsStringAsync();
                GetUserGuidResponse parsedResponse = JsonConvert.DeserializeObject<GetUserGuidResponse>(jsonResponse);
                if (!parsedResponse.isValid)
                {
                    return null;
                }

                string guid = parsedResponse.guid;
                Role role = StringToRole(parsedResponse.role);
                string tenant = parsedResponse.tenant;
                return new UserGuidResult(guid, role, tenant);
            }
        }
    }

}
