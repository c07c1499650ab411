using System;
using System.ComponentModel;
using ObjCRuntime;
using Foundation;
using CoreFoundation;

namespace AdalBinding
{
	/// <summary>The <c>ADUserInformation</c> class exposes the various bits of information related to a
	/// user. The properties of this class are immutable and built from user's unique ID
	/// token.</summary>
	[Register ("ADUserInformation", true)]
	public class ADUserInformation : NSObject, INSCoding, INativeObject, IDisposable, INSCopying, INSSecureCoding
	{
		[Preserve(Conditional = true)]
		[Export("copyWithZone:")]
		[BindingImpl(BindingImplOptions.Optimizable)]
		public virtual NSObject Copy(NSZone zone)
		{
			// These checks throw before zone.Handle or encoder.Handle would be read, so a null
			// argument never reaches native code.
			if (zone == null)
				throw new ArgumentNullException("zone");
			// Picks direct dispatch for this class itself and super dispatch for managed
			// subclasses, as set in the constructors. Every instance member below follows this
			// same split.
			if (IsDirectBinding)
				return Runtime.GetNSObject(ApiDefinition.Messaging.IntPtr_objc_msgSend_IntPtr (this.Handle, selCopyWithZone_Handle, zone.Handle));
			else
				return Runtime.GetNSObject(ApiDefinition.Messaging.IntPtr_objc_msgSendSuper_IntPtr (this.SuperHandle, selCopyWithZone_Handle, zone.Handle));
		}
		
		[Preserve(Conditional = true)]
		[Export("encodeWithCoder:")]
		[BindingImpl(BindingImplOptions.Optimizable)]
		public virtual void EncodeTo(NSCoder encoder)
		{
			if (encoder == null)
				throw new ArgumentNullException("encoder");
			if (IsDirectBinding) {
				ApiDefinition.Messaging.void_objc_msgSend_IntPtr (this.Handle, selEncodeWithCoder_Handle, encoder.Handle);
			} else {
				ApiDefinition.Messaging.void_objc_msgSendSuper_IntPtr (this.SuperHandle, selEncodeWithCoder_Handle, encoder.Handle);
			}
		}
		/// <param name="userId">A <see cref="System.String" /> that represents the user.</param>
		/// <summary>Normalizes the user ID - makes it lowercase and removes unnecessary whitespaces.</summary>
		[Export("normalizeUserId:")]
		[BindingImpl(BindingImplOptions.Optimizable)]
		public static string NormalizeUserId(string userId)
		{
			if (userId == null)
				throw new ArgumentNullException("userId");
			// The managed string is turned into a native CFString because the native method takes
			// a string object, not managed memory.
			IntPtr userIdPtr = CFString.CreateNative(userId);
			// This is a class method, so it is sent to class_ptr rather than to an instance. The
			// static method has no IsDirectBinding test because no instance exists to check.
			var ret = CFString.FromHandle(ApiDefinition.Messaging.IntPtr_objc_msgSend_IntPtr (class_ptr,selNormalizeUserId_Handle, userIdPtr));
			// The native string is released only after FromHandle has already copied the result
			// into a managed string. If this call is moved above the FromHandle line, the argument
			// could be released while the native call or its result still refers to it.
			CFString.ReleaseNative(userIdPtr);
			return ret;
		}
		/// <summary>Initialized the <see cref="AdalBinding.ADUserInformation" /> object that represents
		/// an user by using all the information contained in the ID token.</summary>
		///
		/// <param name="idToken">A <see cref="System.String" /> that contains the raw string representing the
		/// user's unique ID token.</param>
		/// <param name="error">Used for error reporting during the operation.</param>
		///
		/// <returns>Returns <see cref="AdalBinding.ADUserInformation" /> object that represents an user in
		/// the context of current directory, client and resource.</returns>
		///
		[Export("userInformationWithIdToken:error:")]
		[BindingImpl(BindingImplOptions.Optimizable)]
		public static ADUserInformation UserInformationWithIdToken(string idToken, out ADAuthenticationError error)
		{
			if (idToken == null)
				throw new ArgumentNullException("idToken");
			// The error pointer starts as IntPtr.Zero so that a call without an error leaves it
			// zero. GetNSObject then returns null for error.
			IntPtr errorPtr = IntPtr.Zero;
			var idTokenPtr = CFString.CreateNative(idToken);
			// The native side fills errorPtr by reference. ret may be null when the token cannot
			// be parsed, and error then carries the reason.
			var ret = Runtime.GetNSObject<ADUserInformation> (ApiDefinition.Messaging.IntPtr_objc_msgSend_IntPtr_ref_IntPtr (class_ptr,selUserInformationWithIdToken_Error_Handle, idTokenPtr, ref errorPtr));
			// Released only after the call has returned, for the same reason as in
			// NormalizeUserId.
			CFString.ReleaseNative(idTokenPtr);
			// error is always assigned, as the out parameter requires. It is null on success.
			error = Runtime.GetNSObject<ADAuthenticationError> (errorPtr);
			return ret;
		}

		#region Selectors
		[BindingImpl (BindingImplOptions.Optimizable)]
		const string selAllClaims = "allClaims";
		[BindingImpl (BindingImplOptions.Optimizable)]
		const string selCopyWithZone_ = "copyWithZone:";
		[BindingImpl (BindingImplOptions.Optimizable)]
		const string selEMail = "eMail";
		[BindingImpl (BindingImplOptions.Optimizable)]
		const string selEncodeWithCoder_ = "encodeWithCoder:";
		[BindingImpl (BindingImplOptions.Optimizable)]
		const string selFamilyName = "familyName";
		[BindingImpl (BindingImplOptions.Optimizable)]
		const string selGivenName = "givenName";
		[BindingImpl (BindingImplOptions.Optimizable)]
		const string selGuestId = "guestId";
		[BindingImpl (BindingImplOptions.Optimizable)]
		const string selIdentityProvider = "identityProvider";
		[BindingImpl (BindingImplOptions.Optimizable)]
		const string selNormalizeUserId_ = "normalizeUserId:";
		[BindingImpl (BindingImplOptions.Optimizable)]
		const string selRawIdToken = "rawIdToken";
		[BindingImpl (BindingImplOptions.Optimizable)]
		const string selSubject = "subject";
		[BindingImpl (BindingImplOptions.Optimizable)]
		const string selTenantId = "tenantId";
		[BindingImpl (BindingImplOptions.Optimizable)]
		const string selUniqueId = "uniqueId";
		[BindingImpl (BindingImplOptions.Optimizable)]
		const string selUniqueName = "uniqueName";
		[BindingImpl (BindingImplOptions.Optimizable)]
		const string selUpn = "upn";
		[BindingImpl (BindingImplOptions.Optimizable)]
		const string selUserId = "userId";
		[BindingImpl (BindingImplOptions.Optimizable)]
		const string selUserIdDisplayable = "userIdDisplayable";
		[BindingImpl (BindingImplOptions.Optimizable)]
		const string selUserInformationWithIdToken_Error_ = "userInformationWithIdToken:error:";
		[BindingImpl (BindingImplOptions.Optimizable)]
		const string selUserObjectId = "userObjectId";

		/// <summary>
		/// These selector handles are looked up once, when the type is initialized, and reused by
		/// every call. Each string must match the Export name exactly, or the native call will fail
		/// at runtime.
		/// </summary>
		internal static readonly IntPtr selAllClaimsHandle = Selector.GetHandle ("allClaims");
		internal static readonly IntPtr selCopyWithZone_Handle = Selector.GetHandle ("copyWithZone:");
		internal static readonly IntPtr selEMailHandle = Selector.GetHandle ("eMail");
		internal static readonly IntPtr selEncodeWithCoder_Handle = Selector.GetHandle ("encodeWithCoder:");
		internal static readonly IntPtr selFamilyNameHandle = Selector.GetHandle ("familyName");
		internal static readonly IntPtr selGivenNameHandle = Selector.GetHandle ("givenName");
		internal static readonly IntPtr selGuestIdHandle = Selector.GetHandle ("guestId");
		internal static readonly IntPtr selIdentityProviderHandle = Selector.GetHandle ("identityProvider");
		internal static readonly IntPtr selNormalizeUserId_Handle = Selector.GetHandle ("normalizeUserId:");
		internal static readonly IntPtr selRawIdTokenHandle = Selector.GetHandle ("rawIdToken");
		internal static readonly IntPtr selSubjectHandle = Selector.GetHandle ("subject");
		internal static readonly IntPtr selTenantIdHandle = Selector.GetHandle ("tenantId");
		internal static readonly IntPtr selUniqueIdHandle = Selector.GetHandle ("uniqueId");
		internal static readonly IntPtr selUniqueNameHandle = Selector.GetHandle ("uniqueName");
		internal static readonly IntPtr selUpnHandle = Selector.GetHandle ("upn");
		internal static readonly IntPtr selUserIdHandle = Selector.GetHandle ("userId");
		internal static readonly IntPtr selUserIdDisplayableHandle = Selector.GetHandle ("userIdDisplayable");
		internal static readonly IntPtr selUserInformationWithIdToken_Error_Handle = Selector.GetHandle ("userInformationWithIdToken:error:");
		internal static readonly IntPtr selUserObjectIdHandle = Selector.GetHandle ("userObjectId");
		#endregion
		#region Subclass
		/// <summary>
		/// This is the native class looked up by name. If it is not loaded, the handle is zero and
		/// every class-method call here will fail.
		/// </summary>
		[BindingImplAttribute (BindingImplOptions.Optimizable)]
		internal static readonly IntPtr class_ptr = Class.GetHandle ("ADUserInformation");

		/// <summary>
		/// The base NSObject uses this handle to know which native class to allocate for instances
		/// made from managed code.
		/// </summary>
		public override IntPtr ClassHandle {
			get { return class_ptr; }
		}

		[EditorBrowsable (EditorBrowsableState.Never)]
		[BindingImpl (BindingImplOptions.Optimizable)]
		[Export ("init")]
		public ADUserInformation () : base (NSObjectFlag.Empty)
		{
			// A subclass declared in another assembly must reach the native methods through the
			// superclass, so the objc_msgSendSuper branches are used instead. The same test is
			// repeated in every constructor because each one sets this flag before any message is
			// sent.
			IsDirectBinding = GetType ().Assembly == ApiDefinition.Messaging.this_assembly;
			if (IsDirectBinding) {
				// InitializeHandle stores the handle returned by init, which may differ from the
				// allocated one. The name "init" is passed so that a failure can be reported
				// against this initializer.
				InitializeHandle (ApiDefinition.Messaging.IntPtr_objc_msgSend(Handle, Selector.GetHandle ("init")), "init");
			} else {
				InitializeHandle (ApiDefinition.Messaging.IntPtr_objc_msgSendSuper(SuperHandle, Selector.GetHandle ("init")), "init");
			}
		}

		[EditorBrowsable (EditorBrowsableState.Never)]
		[Export ("initWithCoder:")]
		[DesignatedInitializer]
		[BindingImpl (BindingImplOptions.Optimizable)]
		public ADUserInformation (NSCoder coder) : base (NSObjectFlag.Empty)
		{
			IsDirectBinding = GetType ().Assembly == ApiDefinition.Messaging.this_assembly;
			if (IsDirectBinding) {
				InitializeHandle (ApiDefinition.Messaging.IntPtr_objc_msgSend_IntPtr (this.Handle, Selector.GetHandle ("initWithCoder:"), coder.Handle), "initWithCoder:");
			} else {
				InitializeHandle (ApiDefinition.Messaging.IntPtr_objc_msgSendSuper_IntPtr (this.SuperHandle, Selector.GetHandle ("initWithCoder:"), coder.Handle), "initWithCoder:");
			}
		}

		[EditorBrowsable (EditorBrowsableState.Never)]
		[BindingImpl (BindingImplOptions.Optimizable)]
		protected ADUserInformation (NSObjectFlag t) : base (t)
		{
			// This constructor is for subclasses that send their own init. It only records the
			// dispatch mode.
			IsDirectBinding = GetType ().Assembly == ApiDefinition.Messaging.this_assembly;
		}

		[EditorBrowsable (EditorBrowsableState.Never)]
		[BindingImpl (BindingImplOptions.Optimizable)]
		protected internal ADUserInformation (IntPtr handle) : base (handle)
		{
			IsDirectBinding = GetType ().Assembly == ApiDefinition.Messaging.this_assembly;
		}
		/// <summary>The claims available inside the unique ID token of user.</summary>
		///
		/// <value>A dictionary with various properties related to the user. The properties are
		/// represented using the original claim names and as such this value cannot be
		/// localized in different languages.</value>
		///
		[Export ("allClaims")]
		[BindingImpl (BindingImplOptions.Optimizable)]
		public virtual NSDictionary AllClaims {
			get {
				if (IsDirectBinding) {
					// The dictionary keys are the raw claim names from the token. GetNSObject
					// returns null when the native getter returns nil.
					return Runtime.GetNSObject<NSDictionary> (ApiDefinition.Messaging.IntPtr_objc_msgSend(this.Handle, selAllClaimsHandle));
				} else {
					return Runtime.GetNSObject<NSDictionary> (ApiDefinition.Messaging.IntPtr_objc_msgSendSuper(this.SuperHandle, selAllClaimsHandle));
				}
			}
		}
		/// <summary>User's email address.</summary>
		///
		/// <value>Email address if present, or null otherwise.</value>
		///
		[Export ("eMail")]
		[BindingImpl (BindingImplOptions.Optimizable)]
		public virtual string EMail {
			get {
				if (IsDirectBinding) {
					// CFString.FromHandle returns null for a nil handle, so each string property
					// here can be null when its claim is absent.
					return CFString.FromHandle(ApiDefinition.Messaging.IntPtr_objc_msgSend(this.Handle, selEMailHandle));
				} else {
					return CFString.FromHandle(ApiDefinition.Messaging.IntPtr_objc_msgSendSuper(this.SuperHandle, selEMailHandle));
				}
			}
		}
		/// <summary>Represents the family name of user.</summary>
		///
		/// <value>Family name of user. In unique ID token, this represents the family name or the last
		/// name of the user.</value>
		///
		[Export ("familyName")]
		[BindingImpl (BindingImplOptions.Optimizable)]
		public virtual string FamilyName {
			get {
				if (IsDirectBinding) {
					return CFString.FromHandle(ApiDefinition.Messaging.IntPtr_objc_msgSend(this.Handle, selFamilyNameHandle));
				} else {
					return CFString.FromHandle(ApiDefinition.Messaging.IntPtr_objc_msgSendSuper(this.SuperHandle, selFamilyNameHandle));
				}
			}
		}
		/// <summary>Represents the given name of the user.</summary>
		///
		/// <value>Given name of the user. In unique ID token, this represents the given name or the first
		/// name of the user.</value>
		///
		[Export ("givenName")]
		[BindingImpl (BindingImplOptions.Optimizable)]
		public virtual string GivenName {
			get {
				if (IsDirectBinding) {
					return CFString.FromHandle(ApiDefinition.Messaging.IntPtr_objc_msgSend(this.Handle, selGivenNameHandle));
				} else {
					return CFString.FromHandle(ApiDefinition.Messaging.IntPtr_objc_msgSendSuper(this.SuperHandle, selGivenNameHandle));
				}
			}
		}
		/// <summary>Represents the guest ID of the user.</summary>
		///
		/// <value>Guest ID of the user in the current tenant.</value>
		///
		[Export ("guestId")]
		[BindingImpl (BindingImplOptions.Optimizable)]
		public virtual string GuestId {
			get {
				if (IsDirectBinding) {
					return CFString.FromHandle(ApiDefinition.Messaging.IntPtr_objc_msgSend(this.Handle, selGuestIdHandle));
				} else {
					return CFString.FromHandle(ApiDefinition.Messaging.IntPtr_objc_msgSendSuper(this.SuperHandle, selGuestIdHandle));
				}
			}
		}
		/// <summary>Represents the identity provider of the user.</summary>
		///
		/// <value>A string representing the identity provider in the unique ID token (Issuer). The value is
		/// always returned as all lower case.</value>
		///
		[Export ("identityProvider")]
		[BindingImpl (BindingImplOptions.Optimizable)]
		public virtual string IdentityProvider {
			get {
				if (IsDirectBinding) {
					// Comparisons against this value should be made in lower case, since the value
					// is returned that way.
					return CFString.FromHandle(ApiDefinition.Messaging.IntPtr_objc_msgSend(this.Handle, selIdentityProviderHandle));
				} else {
					return CFString.FromHandle(ApiDefinition.Messaging.IntPtr_objc_msgSendSuper(this.SuperHandle, selIdentityProviderHandle));
				}
			}
		}
		/// <summary>The raw string representing the unique ID token.</summary>
		///
		/// <value>Raw string representation of the unique ID token.</value>
		///
		[Export ("rawIdToken")]
		[BindingImpl (BindingImplOptions.Optimizable)]
		public virtual string RawIdToken {
			get {
				if (IsDirectBinding) {
					return CFString.FromHandle(ApiDefinition.Messaging.IntPtr_objc_msgSend(this.Handle, selRawIdTokenHandle));
				} else {
					return CFString.FromHandle(ApiDefinition.Messaging.IntPtr_objc_msgSendSuper(this.SuperHandle, selRawIdTokenHandle));
				}
			}
		}
		/// <summary>Represents the subject in the unique ID token.</summary>
		///
		/// <value>Subject in the ID token.</value>
		///
		[Export ("subject")]
		[BindingImpl (BindingImplOptions.Optimizable)]
		public virtual string Subject {
			get {
				if (IsDirectBinding) {
					return CFString.FromHandle(ApiDefinition.Messaging.IntPtr_objc_msgSend(this.Handle, selSubjectHandle));
				} else {
					return CFString.FromHandle(ApiDefinition.Messaging.IntPtr_objc_msgSendSuper(this.SuperHandle, selSubjectHandle));
				}
			}
		}
		/// <summary>Tenant ID associated with the user.</summary>
		///
		/// <value>Tenant ID associated with the user. This value is available only in common endpoint
		/// mode.</value>
		///
		[Export ("tenantId")]
		[BindingImpl (BindingImplOptions.Optimizable)]
		public virtual string TenantId {
			get {
				if (IsDirectBinding) {
					return CFString.FromHandle(ApiDefinition.Messaging.IntPtr_objc_msgSend(this.Handle, selTenantIdHandle));
				} else {
					return CFString.FromHandle(ApiDefinition.Messaging.IntPtr_objc_msgSendSuper(this.SuperHandle, selTenantIdHandle));
				}
			}
		}
		/// <summary>Represents the raw unique ID of the user.</summary>
		///
		/// <value>Raw unique ID of the user. For organizational users, this is the objectId, and for
		/// consumer users, this is the value of "sub" claim from unique ID token.</value>
		///
		[Export ("uniqueId")]
		[BindingImpl (BindingImplOptions.Optimizable)]
		public virtual string UniqueId {
			get {
				if (IsDirectBinding) {
					return CFString.FromHandle(ApiDefinition.Messaging.IntPtr_objc_msgSend(this.Handle, selUniqueIdHandle));
				} else {
					return CFString.FromHandle(ApiDefinition.Messaging.IntPtr_objc_msgSendSuper(this.SuperHandle, selUniqueIdHandle));
				}
			}
		}
		/// <summary>The unique name of user.</summary>
		///
		/// <value>Returns the unique name of user. This value is used to display purposes and is not
		/// guaranteed to be the same across multiple acquireToken calls. Unique Name is available only in unique ID token.
		/// For an AAD user, uniqueName may evaluate to a string that contains "unknown_user". In such cases, use <see cref="AdalBinding.ADUserInformation.UserId" /> instead.</value>
		///
		[Export ("uniqueName")]
		[BindingImpl (BindingImplOptions.Optimizable)]
		public virtual string UniqueName {
			get {
				if (IsDirectBinding) {
					// This value is for display only and can contain "unknown_user". Use UserId or
					// UniqueId as a key instead.
					return CFString.FromHandle(ApiDefinition.Messaging.IntPtr_objc_msgSend(this.Handle, selUniqueNameHandle));
				} else {
					return CFString.FromHandle(ApiDefinition.Messaging.IntPtr_objc_msgSendSuper(this.SuperHandle, selUniqueNameHandle));
				}
			}
		}
		/// <summary>An optional string property that represented the User Principal Name (UPN) of a user.</summary>
		///
		/// <value>UPN of the user. May be empty if the upn claim is not present in unique id token.</value>
		///
		[Export ("upn")]
		[BindingImpl (BindingImplOptions.Optimizable)]
		public virtual string Upn {
			get {
				if (IsDirectBinding) {
					// May be null or empty when the token has no upn claim. Check for both before
					// using it.
					return CFString.FromHandle(ApiDefinition.Messaging.IntPtr_objc_msgSend(this.Handle, selUpnHandle));
				} else {
					return CFString.FromHandle(ApiDefinition.Messaging.IntPtr_objc_msgSendSuper(this.SuperHandle, selUpnHandle));
				}
			}
		}
		/// <summary>Represents the user ID of the user.</summary>
		///
		/// <value>Value of the user's userId. This claim is not available for all users and in such
		/// cases, a GUID would be used as userId.</value>
		///
		[Export ("userId")]
		[BindingImpl (BindingImplOptions.Optimizable)]
		public virtual string UserId {
			get {
				if (IsDirectBinding) {
					return CFString.FromHandle(ApiDefinition.Messaging.IntPtr_objc_msgSend(this.Handle, selUserIdHandle));
				} else {
					return CFString.FromHandle(ApiDefinition.Messaging.IntPtr_objc_msgSendSuper(this.SuperHandle, selUserIdHandle));
				}
			}
		}
		/// <summary>Evaluates to true if the value of userId property can be used to display purposes.</summary>
		///
		/// <value>True if the userId claim is present in the unique ID token and suitable for display.</value>
		///
		[Export ("userIdDisplayable")]
		[BindingImpl (BindingImplOptions.Optimizable)]
		public virtual bool UserIdDisplayable {
			get {
				if (IsDirectBinding) {
					// This reads the native BOOL directly, so the bool overload of msgSend is
					// needed rather than the IntPtr one.
					return ApiDefinition.Messaging.bool_objc_msgSend(this.Handle, selUserIdDisplayableHandle);
				} else {
					return ApiDefinition.Messaging.bool_objc_msgSendSuper(this.SuperHandle, selUserIdDisplayableHandle);
				}
			}
		}
		/// <summary>Represents the unique object ID of the user.</summary>
		///
		/// <value>Object ID of the user. This value is present in AAD unique ID token and cannot be
		/// changed and hence is guaranteed to be the same across different OAuth calls.</value>
		///
		[Export ("userObjectId")]
		[BindingImpl (BindingImplOptions.Optimizable)]
		public virtual string UserObjectId {
			get {
				if (IsDirectBinding) {
					// This is the stable identifier across calls. Prefer it over UniqueName when
					// matching users.
					return CFString.FromHandle(ApiDefinition.Messaging.IntPtr_objc_msgSend(this.Handle, selUserObjectIdHandle));
				} else {
					return CFString.FromHandle(ApiDefinition.Messaging.IntPtr_objc_msgSendSuper(this.SuperHandle, selUserObjectIdHandle));
				}
			}
		}
		#endregion
	}

	/// <summary>
	/// Only the class method is used from this type. The instance constructors exist so the runtime
	/// can wrap native instances.
	/// </summary>
	[Register ("ADWebAuthController", true)]
	public class ADWebAuthController : NSObject
	{
		public override IntPtr ClassHandle {
			get { return class_ptr; }
		}
		[EditorBrowsable (EditorBrowsableState.Never)]
		[Export ("init")]
		[BindingImpl (BindingImplOptions.Optimizable)]
		public ADWebAuthController () : base (NSObjectFlag.Empty)
		{
			IsDirectBinding = GetType ().Assembly == ApiDefinition.Messaging.this_assembly;
			if (IsDirectBinding) {
				InitializeHandle (ApiDefinition.Messaging.IntPtr_objc_msgSend(Handle, Selector.GetHandle ("init")), "init");
			} else {
				InitializeHandle (ApiDefinition.Messaging.IntPtr_objc_msgSendSuper(SuperHandle, Selector.GetHandle ("init")), "init");
			}
		}

		[EditorBrowsable (EditorBrowsableState.Never)]
		[BindingImpl (BindingImplOptions.Optimizable)]
		protected ADWebAuthController (NSObjectFlag t) : base (t)
		{
			IsDirectBinding = GetType ().Assembly == ApiDefinition.Messaging.this_assembly;
		}

		[EditorBrowsable (EditorBrowsableState.Never)]
		[BindingImpl (BindingImplOptions.Optimizable)]
		protected internal ADWebAuthController (IntPtr handle) : base (handle)
		{
			IsDirectBinding = GetType ().Assembly == ApiDefinition.Messaging.this_assembly;
		}
		[Export ("cancelCurrentWebAuthSession")]
		[BindingImpl (BindingImplOptions.Optimizable)]
		public static void CancelCurrentWebAuthSession()
		{
			// This is sent to the class, so it acts on whichever web sign-in the native library
			// currently has open. It has no instance to check, so it always uses direct dispatch.
			ApiDefinition.Messaging.void_objc_msgSend(class_ptr, selCancelCurrentWebAuthSessionHandle);
		}
		#region Subclass
		[BindingImpl (BindingImplOptions.Optimizable)]
		const string selCancelCurrentWebAuthSession = "cancelCurrentWebAuthSession";
		/// <summary>
		/// Resolved once, when the type is initialized, like the selectors in ADUserInformation.
		/// </summary>
		static readonly IntPtr selCancelCurrentWebAuthSessionHandle = Selector.GetHandle ("cancelCurrentWebAuthSession");
		[BindingImplAttribute (BindingImplOptions.Optimizable)]
		internal static readonly IntPtr class_ptr = Class.GetHandle ("ADWebAuthController");
		#endregion
	}
}
