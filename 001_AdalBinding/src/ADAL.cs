/*
 * Exposes a native Objective-C library to C# by mirroring its declarations: delegates stand in for
 * native block typedefs, and uint-backed enums stand in for NSUInteger enums. Constants resolves
 * exported NSString symbols on demand. Each Constants property hands its own backing field and
 * symbol name to LoadConstant, which looks the symbol up in the app's own linked code and keeps
 * the result for later reads. IADTokenCacheDelegate declares the four selectors the native side
 * calls on a token cache delegate, each receiving an ADTokenCache.
 */
using Foundation;
using ObjCRuntime;
using System;

namespace AdalBinding
{
  // typedef void (^ADLogCallback)(ADALLogLevel logLevel, NSString *message,
  // NSString *additionalInformation, NSInteger errorCode,
  // NSDictionary *userInfo);
  public delegate void LogCallback(AdalLogLevel arg0, string arg1, string arg2, nint arg3, NSDictionary arg4);

  // typedef void (^ADAuthenticationCallback)(ADAuthenticationResult *result)
  // NS_REFINED_FOR_SWIFT;
  public delegate void ADAuthenticationCallback(ADAuthenticationResult arg0);

  // typedef NS_ENUM(NSUInteger, ADUserIdentifierType)
  public enum ADUserIdentifierType : uint
  {
    /// <summary>
    /// Values are implicit ordinals 0, 1 and 2 and reach native code as raw numbers, so reordering
    /// or inserting a member changes what native code receives.
    /// </summary>
    UniqueId,
    OptionalDisplayableId,
    RequiredDisplayableId
  }

  // typedef void (^ADParametersCompletion)(ADAuthenticationParameters * __nullable,
  // ADAuthenticationError * __nullable) NS_REFINED_FOR_SWIFT;
  public delegate void ADParametersCompletion(ADAuthenticationParameters arg0, ADAuthenticationError arg1);

  // typedef NS_ENUM(NSUInteger, ADPromptBehavior)
  public enum ADPromptBehavior : uint
  {

    // Default. Shows the PSOT page, without clearing the cookies.
    PromptAuto,
    // Always shows the PSOT page.
    PromptAlways,
    // Shows the PSOT page if needed.
    PromptRefreshSession,
    // Forces the prompt until the web process exits. No SSO will be used.
    ForcePrompt,
  }

  // typedef NS_ENUM(NSUInteger, ADAuthenticationResultStatus)
  public enum ADAuthenticationResultStatus : uint
  {
    /// <summary>
    /// Native results arrive as raw numbers 0, 1 and 2 and are mapped by position, so this order
    /// must stay the same as in the native enum.
    /// </summary>
    Succeeded,
    UserCancelled,
    Failed,
  }

  // typedef NS_ENUM(NSUInteger, ADLogLevel)
  public enum AdalLogLevel : uint
  {
    /// <summary>
    /// Values are explicit, so reordering members cannot shift them; for example, a native level of
    /// 3 maps to EvelInfo.
    /// </summary>
    EvelNoLog = 0,
    EvelError = 1,
    EvelWarn = 2,
    EvelInfo = 3,
    EvelVerbose = 4,
    /// <summary>
    /// Ast shares the value 4 with EvelVerbose, so a native value of 4 equals both members and
    /// Enum.ToString may print either name. A switch also cannot list both as separate cases.
    /// </summary>
    Ast = 4,
  }

  // typedef NS_ENUM(NSInteger, AHHTTPStatusCodes)
  public enum HTTPStatusCodes : uint
  {
    /// <summary>
    /// 401 is the standard HTTP Unauthorized status code, so a numeric status can be compared with
    /// this member after a cast.
    /// </summary>
    HttpUnauthorized = 401,
  }

  // typedef NS_ENUM(NSUInteger, ADCredentialsType)
  public enum ADCredentialsType : uint
  {
    //Decided by ADAL depending on where we are.
    Auto,
    //Always used embedded UI type of authentication.
    Embedded,
  }

  // typedef NS_ENUM(NSUInteger, AD_USER_ASSERTION_TYPE)
  public enum ADAssertionType : uint
  {
    /// <summary>
    /// Implicit ordinals: AdSaml11 is 0 and AdSaml2 is 1, and native code sees only these numbers.
    /// </summary>
    AdSaml11,
    AdSaml2,
  }

  /// <summary>
  /// Every property here is read-only and, after the first successful lookup, returns the NSString
  /// held in its backing field.
  /// </summary>
  public static class Constants
  {
    /// <summary>
    /// Each of these fields is a per-symbol cache slot that stays null until its property is first
    /// read. Only LoadConstant writes to them, through its ref parameter.
    /// </summary>
    [BindingImpl(BindingImplOptions.GeneratedCode | BindingImplOptions.Optimizable)]
    static NSString _ADAuthenticationErrorDomain;
    [BindingImpl(BindingImplOptions.GeneratedCode | BindingImplOptions.Optimizable)]
    static NSString _ADBrokerResponseErrorDomain;
    [BindingImpl(BindingImplOptions.GeneratedCode | BindingImplOptions.Optimizable)]
    static NSString _ADHTTPErrorCodeDomain;
    [BindingImpl(BindingImplOptions.GeneratedCode | BindingImplOptions.Optimizable)]
    static NSString _ADKeychainErrorDomain;
    [BindingImpl(BindingImplOptions.GeneratedCode | BindingImplOptions.Optimizable)]
    static NSString _ADOAuthServerErrorDomain;
    [BindingImpl(BindingImplOptions.GeneratedCode | BindingImplOptions.Optimizable)]
    static NSString _ADWebAuthDidCompleteNotification;
    [BindingImpl(BindingImplOptions.GeneratedCode | BindingImplOptions.Optimizable)]
    static NSString _ADWebAuthDidFailNotification;
    [BindingImpl(BindingImplOptions.GeneratedCode | BindingImplOptions.Optimizable)]
    static NSString _ADWebAuthDidFinishLoadNotification;
    [BindingImpl(BindingImplOptions.GeneratedCode | BindingImplOptions.Optimizable)]
    static NSString _ADWebAuthDidReceieveResponseFromBroker;
    [BindingImpl(BindingImplOptions.GeneratedCode | BindingImplOptions.Optimizable)]
    static NSString _ADWebAuthDidStartLoadNotification;
    [BindingImpl(BindingImplOptions.GeneratedCode | BindingImplOptions.Optimizable)]
    static NSString _ADWebAuthWillSwitchToBrokerApp;

    /// <summary>
    /// Takes the slot by ref so the looked-up value is written back into the caller's static field,
    /// which lets one helper serve every property.
    /// </summary>
    static NSString LoadConstant(ref NSString storage, string symbol)
    {
      // The lookup runs only while the slot is null; if it yields null, the slot stays null and
      // the next read tries again.
      if (storage == null)
        storage = Dlfcn.GetStringConstant(Libraries.__Internal.Handle, symbol);
      // Returns the slot rather than the lookup result, so both a fresh lookup and a cached read
      // go through the same exit.
      return storage;
    }

    // extern NSString * _Nonnull const ADAuthenticationErrorDomain __attribute__((visibility("default")));
    [Field("ADAuthenticationErrorDomain", "__Internal")]
    public static NSString ADAuthenticationErrorDomain
    {
      // The symbol string must name the same export as the Field attribute above, because
      // LoadConstant uses only the string it is passed. The same pairing holds for each property
      // below.
      get { return LoadConstant(ref _ADAuthenticationErrorDomain, "ADAuthenticationErrorDomain"); }
    }

    // extern NSString * _Nonnull const ADBrokerResponseErrorDomain __attribute__((visibility("default")));
    [Field("ADBrokerResponseErrorDomain", "__Internal")]
    public static NSString ADBrokerResponseErrorDomain
    {
      get { return LoadConstant(ref _ADBrokerResponseErrorDomain, "ADBrokerResponseErrorDomain"); }
    }

    // extern NSString * _Nonnull const ADHTTPErrorCodeDomain __attribute__((visibility("default")));
    [Field("ADHTTPErrorCodeDomain", "__Internal")]
    public static NSString ADHTTPErrorCodeDomain
    {
      get { return LoadConstant(ref _ADHTTPErrorCodeDomain, "ADHTTPErrorCodeDomain"); }
    }

    // extern NSString * _Nonnull const ADKeychainErrorDomain __attribute__((visibility("default")));
    [Field("ADKeychainErrorDomain", "__Internal")]
    public static NSString ADKeychainErrorDomain
    {
      get { return LoadConstant(ref _ADKeychainErrorDomain, "ADKeychainErrorDomain"); }
    }

    // extern NSString * _Nonnull const ADOAuthServerErrorDomain __attribute__((visibility("default")));
    [Field("ADOAuthServerErrorDomain", "__Internal")]
    public static NSString ADOAuthServerErrorDomain
    {
      get { return LoadConstant(ref _ADOAuthServerErrorDomain, "ADOAuthServerErrorDomain"); }
    }

    // extern NSString * _Nonnull const ADWebAuthDidCompleteNotification __attribute__((visibility("default")));
    [Field("ADWebAuthDidCompleteNotification", "__Internal")]
    public static NSString ADWebAuthDidCompleteNotification
    {
      get { return LoadConstant(ref _ADWebAuthDidCompleteNotification, "ADWebAuthDidCompleteNotification"); }
    }

    // extern NSString * _Nonnull const ADWebAuthDidFailNotification __attribute__((visibility("default")));
    [Field("ADWebAuthDidFailNotification", "__Internal")]
    public static NSString ADWebAuthDidFailNotification
    {
      get { return LoadConstant(ref _ADWebAuthDidFailNotification, "ADWebAuthDidFailNotification"); }
    }

    // extern NSString * _Nonnull const ADWebAuthDidFinishLoadNotification __attribute__((visibility("default")));
    [Field("ADWebAuthDidFinishLoadNotification", "__Internal")]
    public static NSString ADWebAuthDidFinishLoadNotification
    {
      get { return LoadConstant(ref _ADWebAuthDidFinishLoadNotification, "ADWebAuthDidFinishLoadNotification"); }
    }

    // extern NSString * _Nonnull const ADWebAuthDidReceieveResponseFromBroker __attribute__((visibility("default")));
    [Field("ADWebAuthDidReceieveResponseFromBroker", "__Internal")]
    public static NSString ADWebAuthDidReceieveResponseFromBroker
    {
      get { return LoadConstant(ref _ADWebAuthDidReceieveResponseFromBroker, "ADWebAuthDidReceieveResponseFromBroker"); }
    }

    // extern NSString * _Nonnull const ADWebAuthDidStartLoadNotification __attribute__((visibility("default")));
    [Field("ADWebAuthDidStartLoadNotification", "__Internal")]
    public static NSString ADWebAuthDidStartLoadNotification
    {
      get { return LoadConstant(ref _ADWebAuthDidStartLoadNotification, "ADWebAuthDidStartLoadNotification"); }
    }

    // extern NSString * _Nonnull const ADWebAuthWillSwitchToBrokerApp __attribute__((visibility("default")));
    [Field("ADWebAuthWillSwitchToBrokerApp", "__Internal")]
    public static NSString ADWebAuthWillSwitchToBrokerApp
    {
      // Same pattern as the rest: its own slot and its own exported name, which must not be shared
      // with another property.
      get { return LoadConstant(ref _ADWebAuthWillSwitchToBrokerApp, "ADWebAuthWillSwitchToBrokerApp"); }
    }
  }

  #region # Protocols
  //
  //  @protocol ADTokenCacheDelegate <NSObject>
  [Foundation.Protocol(Name = "ADTokenCacheDelegate", WrapperType = typeof(ADTokenCacheDelegateWrapper))]
  [Foundation.ProtocolMember(IsRequired = true, IsProperty = false, IsStatic = false, Name = "WillAccessCache", Selector = "willAccessCache:", ParameterType = new[] { typeof(ADTokenCache) }, ParameterByRef = new bool[] { false })]
  [Foundation.ProtocolMember(IsRequired = true, IsProperty = false, IsStatic = false, Name = "DidAccessCache", Selector = "didAccessCache:", ParameterType = new[] { typeof(ADTokenCache) }, ParameterByRef = new bool[] { false })]
  [Foundation.ProtocolMember(IsRequired = true, IsProperty = false, IsStatic = false, Name = "WillWriteCache", Selector = "willWriteCache:", ParameterType = new[] { typeof(ADTokenCache) }, ParameterByRef = new bool[] { false })]
  [Foundation.ProtocolMember(IsRequired = true, IsProperty = false, IsStatic = false, Name = "DidWriteCache", Selector = "didWriteCache:", ParameterType = new[] { typeof(ADTokenCache) }, ParameterByRef = new bool[] { false })]
  public interface IADTokenCacheDelegate : INativeObject, IDisposable
  {
    // Native code calls these methods by the selectors given in Export, passing an ADTokenCache.
    // All four are marked required in the ProtocolMember attributes, so an implementation must
    // supply each one.
    [Export("willAccessCache:")]
    [Preserve(Conditional = true)]
    [BindingImpl(BindingImplOptions.GeneratedCode | BindingImplOptions.Optimizable)]
    void WillAccessCache(ADTokenCache cache);

    // Preserve(Conditional = true) keeps this method through linking only if its type is kept,
    // since native code reaches it by selector and not through a visible C# call.
    [Export("didAccessCache:")]
    [Preserve(Conditional = true)]
    [BindingImpl(BindingImplOptions.GeneratedCode | BindingImplOptions.Optimizable)]
    void DidAccessCache(ADTokenCache cache);

    // The ProtocolMember attribute for this selector lists one ADTokenCache parameter, not passed
    // by reference, matching this signature; changing the signature means changing that attribute
    // too.
    [Export("willWriteCache:")]
    [Preserve(Conditional = true)]
    [BindingImpl(BindingImplOptions.GeneratedCode | BindingImplOptions.Optimizable)]
    void WillWriteCache(ADTokenCache cache);

    // The selector string must match the native protocol exactly, including the trailing colon
    // that marks its single argument.
    [Export("didWriteCache:")]
    [Preserve(Conditional = true)]
    [BindingImpl(BindingImplOptions.GeneratedCode | BindingImplOptions.Optimizable)]
    void DidWriteCache(ADTokenCache cache);
  }
  #endregion
}
