/*
 * Lets an S3 config report a caller-supplied user agent: UserAgent returns the provider's value
 * when it is non-empty and falls back to the base value otherwise. Patch installs a Harmony
 * postfix on InternalSDKUtils.BuildUserAgentString(string) whose Post method returns
 * StaticUserAgent. Because that property is static, the last Patch call sets the value for every
 * later build in the process.
 */
using System;
using Newtonsoft.Json;

using Amazon.S3;

using Amazon.S3.Model;

namespace Scout.Common14.Aws
{
    public class S3ConfigWithUserAgentOverride : AmazonS3Config
    {
        public Func<string> GetUserAgentOverride { get; set; }

        public override string UserAgent
        {
            get
            {
                if(GetUserAgentOverride != null)
                {
                    var userAgent = GetUserAgentOverride();

                    if(!string.IsNullOrEmpty(userAgent))
                    {
                        return userAgent;
                    }
                }

                return base.UserAgent;
            }
        }
        public static string Post(string __result)
        {
            return StaticUserAgent;
        }
        public static string StaticUserAgent { get; set; }

        public static void Patch(string userAgent)
        {
            StaticUserAgent = userAgent;

            var harmony = new HarmonyLib.Harmony("com.restock.posadapter.common");

            var original = typeof(Amazon.Util.Internal.InternalSDKUtils).GetMethod("BuildUserAgentString", new[] { typeof(string) });
            var post = typeof(S3ConfigWithUserAgentOverride).GetMethod("Post");

            harmony.Patch(
                original,
                postfix: new HarmonyLib.HarmonyMethod(post)
            );
        }
    }
}
