using Foundation;
using CoreFoundation;
using AppKit;
using SystemConfiguration;
using ObjCRuntime;
using OpenGL;
using Security;
using CoreGraphics;
using Network;

namespace AdalBinding {
	/// <summary>
	/// Binding for the native class that turns an authentication challenge into an authority and
	/// resource. Every member is read-only or static, so instances come only from the factory
	/// methods below.
	/// </summary>
	[BaseType (typeof (NSObject))]
	interface ADAuthenticationParameters {
		// @property (readonly, nonatomic) NSString * authority;
		[Export ("authority")]
		string Authority { get; }

		// @property (readonly, nonatomic) NSString * resource;
		[Export ("resource")]
		string Resource { get; }

		// @property (readonly, nonatomic) NSDictionary * extractedParameters;
		[Export ("extractedParameters")]
		NSDictionary ExtractedParameters { get; }

		// +(void)parametersFromResourceUrl:(NSURL * _Nonnull)resourceUrl completionBlock:(ADParametersCompletion _Nonnull)completion;
		[Static]
		[Export ("parametersFromResourceUrl:completionBlock:")]
		void ParametersFromResourceUrl (NSUrl resourceUrl, ADParametersCompletion completion);

		// +(ADAuthenticationParameters * _Nullable)parametersFromResponse:(NSHTTPURLResponse * _Nonnull)response error:(ADAuthenticationError * _Nullable * _Nullable)error;
		[Static]
		[Export ("parametersFromResponse:error:")]
		[return: NullAllowed]
		ADAuthenticationParameters ParametersFromResponse (NSHttpUrlResponse response, out ADAuthenticationError error);

		/// <summary>
		/// Unlike the other members, this one has no native signature comment. It parses a raw
		/// WWW-Authenticate header value rather than a full response. As with
		/// ParametersFromResponse, a null return means parsing failed, and the out error then
		/// describes why.
		/// </summary>
		[Static]
		[Export ("parametersFromResponseAuthenticateHeader:error:")]
		[return: NullAllowed]
		ADAuthenticationParameters ParametersFromResponseAuthenticateHeader (string authenticateHeader, out ADAuthenticationError error);
	}

	/// <summary>
	/// Wraps the native token-request result. The binding does not mark the token properties
	/// nullable, so callers should check Status before reading AccessToken or TokenCacheItem.
	/// </summary>
	[BaseType (typeof (NSObject))]
	interface ADAuthenticationResult {
		// @property (readonly, nonatomic) NSString * accessToken;
		[Export ("accessToken")]
		string AccessToken { get; }

		// @property (readonly, nonatomic) NSUUID * correlationId;
		[Export ("correlationId")]
		NSUuid CorrelationId { get; }

		// @property (readonly, nonatomic) ADAuthenticationError * error;
		[Export ("error")]
		ADAuthenticationError Error { get; }

		// @property (readonly, nonatomic) BOOL extendedLifeTimeToken;
		[Export ("extendedLifeTimeToken")]
		bool ExtendedLifeTimeToken { get; }

		// @property (readonly, nonatomic) BOOL multiResourceRefreshToken;
		[Export ("multiResourceRefreshToken")]
		bool MultiResourceRefreshToken { get; }

		// @property (readonly, nonatomic) ADAuthenticationResultStatus status;
		[Export ("status", ArgumentSemantic.Assign)]
		ADAuthenticationResultStatus Status { get; }

		// @property (readonly, nonatomic) ADTokenCacheItem * tokenCacheItem;
		[Export ("tokenCacheItem", ArgumentSemantic.Retain)]
		ADTokenCacheItem TokenCacheItem { get; }
	}

	/// <summary>
	/// Derives from NSError, so it can be passed anywhere an NSError is expected. The native header
	/// declares ErrorDetails and ProtocolCode nonnull.
	/// </summary>
	[BaseType (typeof (NSError))]
	interface ADAuthenticationError {
		// @property (nonatomic, readonly) NSString * _Nonnull errorDetails;
		[Export ("errorDetails")]
		string ErrorDetails { get; }

		// @property (readonly, nonatomic) NSString * _Nonnull protocolCode;
		[Export ("protocolCode")]
		string ProtocolCode { get; }
	}

	/// <summary>
	/// Binding for the native context that acquires tokens from one authority. Instances come
	/// from the static factory; a null return means the authority was rejected and the out error
	/// says why.
	/// </summary>
	[BaseType (typeof (NSObject))]
	interface ADAuthenticationContext {
		// +(ADAuthenticationContext * _Nullable)authenticationContextWithAuthority:(NSString * _Nonnull)authority error:(ADAuthenticationError * _Nullable * _Nullable)error;
		[Static]
		[Export ("authenticationContextWithAuthority:error:")]
		[return: NullAllowed]
		ADAuthenticationContext AuthenticationContextWithAuthority (string authority, out ADAuthenticationError error);

		// -(void)acquireTokenWithResource:(NSString * _Nonnull)resource clientId:(NSString * _Nonnull)clientId redirectUri:(NSURL * _Nonnull)redirectUri promptBehavior:(ADPromptBehavior)promptBehavior userId:(NSString * _Nullable)userId extraQueryParameters:(NSString * _Nullable)queryParams completionBlock:(ADAuthenticationCallback _Nonnull)completionBlock;
		[Export ("acquireTokenWithResource:clientId:redirectUri:promptBehavior:userId:extraQueryParameters:completionBlock:")]
		void AcquireTokenWithResource (string resource, string clientId, NSUrl redirectUri, ADPromptBehavior promptBehavior, [NullAllowed] string userId, [NullAllowed] string queryParams, ADAuthenticationCallback completionBlock);

		// -(void)acquireTokenSilentWithResource:(NSString * _Nonnull)resource clientId:(NSString * _Nonnull)clientId redirectUri:(NSURL * _Nonnull)redirectUri completionBlock:(ADAuthenticationCallback _Nonnull)completionBlock;
		[Export ("acquireTokenSilentWithResource:clientId:redirectUri:completionBlock:")]
		void AcquireTokenSilentWithResource (string resource, string clientId, NSUrl redirectUri, ADAuthenticationCallback completionBlock);
	}
}
