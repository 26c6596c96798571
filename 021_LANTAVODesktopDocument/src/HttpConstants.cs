/*
 * String constants for the drive HTTP API: request header names for access, drive, user and
 * app-sign values, the bucket and an argument, a response error-code header, a language header, a
 * target-directory query key and two error-code texts.
 */
namespace LANTAVO.Desktop.Document
{
    internal static class HttpConstants
    {
        public static readonly string HttpHeaderAccessTokenKey = "fentetor-middleware-auth-access";
        public static readonly string HttpHeaderDriveTokenKey = "fentetor-middleware-drive-access";
        public static readonly string HttpHeaderAppSignKey = "fentetor-middleware-drive-appsign";
        public static readonly string HttpHeaderUserTokenKey = "fentetor-middleware-auth-user";
        public static readonly string HttpHeaderBucketKey = "fentetor-middleware-drive-bucket";
        public static readonly string HttpHeaderApiArgKey = "fentetor-middleware-drive-arg";
        public static readonly string HttpResponseErrorCodeKey = "fentetor-middleware-drive-error-code";
        public static readonly string HttpHeaderLanguageKey = "Language";

        public static readonly string TargetDirIdParameterKey = "targetdirid";

        /// <summary>
        /// Error-code texts for an invalid token and for missing permissions.
        /// </summary>
        public static readonly string ErrorCode = "InvalidToken";
        public static readonly string ErrorInsufficientCode = "InsufficientPermissions";
    }
}
