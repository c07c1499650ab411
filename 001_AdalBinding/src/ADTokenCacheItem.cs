/*
 * Exposes a native Objective-C token cache entry class to managed code: each managed instance
 * holds a pointer to a native object, and every constructor, method and property forwards to it by
 * sending an Objective-C message named by a cached selector. The IsDirectBinding flag is set once
 * in each constructor. For every later call it decides whether the message goes to the object
 * itself through objc_msgSend or to its native superclass through objc_msgSendSuper. String
 * properties are converted to and from native strings around each send, while object-typed
 * properties pass and receive handles wrapped through Runtime.GetNSObject. A native instance is
 * either created by sending init or initWithCoder:, or adopted from an existing pointer. Copying,
 * archiving and user comparison are all done natively, and only their results come back.
 */
using System;
using System.ComponentModel;
using ObjCRuntime;
using CoreFoundation;
using Foundation;

namespace AdalBinding {
    /// <summary>
    /// Maps this managed type onto the existing native class of the same name. The true argument
    /// marks it as a wrapper over a class that already exists natively, rather than one to be
    /// created from managed code.
    /// </summary>
    [Register ("ADTokenCacheItem", true)]
    public class ADTokenCacheItem : NSObject, INSCoding, INativeObject, IDisposable, INSCopying, INSSecureCoding {

        /// <summary>
        /// Selector names for the exported members, kept as string constants. The message sends
        /// below use the static handle fields declared beside each member, which are resolved from
        /// the same names.
        /// </summary>
        [BindingImpl (BindingImplOptions.GeneratedCode | BindingImplOptions.Optimizable)]
        const string selAccessToken = "accessToken";
        [BindingImpl (BindingImplOptions.GeneratedCode | BindingImplOptions.Optimizable)]
        const string selAccessTokenType = "accessTokenType";
        [BindingImpl (BindingImplOptions.GeneratedCode | BindingImplOptions.Optimizable)]
        const string selAuthority = "authority";
        [BindingImpl (BindingImplOptions.GeneratedCode | BindingImplOptions.Optimizable)]
        const string selClientId = "clientId";
        [BindingImpl (BindingImplOptions.GeneratedCode | BindingImplOptions.Optimizable)]
        const string selCopyWithZone_ = "copyWithZone:";
        [BindingImpl (BindingImplOptions.GeneratedCode | BindingImplOptions.Optimizable)]
        const string selEncodeWithCoder_ = "encodeWithCoder:";
        [BindingImpl (BindingImplOptions.GeneratedCode | BindingImplOptions.Optimizable)]
        const string selExpiresOn = "expiresOn";
        [BindingImpl (BindingImplOptions.GeneratedCode | BindingImplOptions.Optimizable)]
        const string selFamilyId = "familyId";
        [BindingImpl (BindingImplOptions.GeneratedCode | BindingImplOptions.Optimizable)]
        const string selIsEmptyUser = "isEmptyUser";
        [BindingImpl (BindingImplOptions.GeneratedCode | BindingImplOptions.Optimizable)]
        const string selIsExpired = "isExpired";
        [BindingImpl (BindingImplOptions.GeneratedCode | BindingImplOptions.Optimizable)]
        const string selIsMultiResourceRefreshToken = "isMultiResourceRefreshToken";
        [BindingImpl (BindingImplOptions.GeneratedCode | BindingImplOptions.Optimizable)]
        const string selIsSameUser_ = "isSameUser:";
        [BindingImpl (BindingImplOptions.GeneratedCode | BindingImplOptions.Optimizable)]
        const string selRefreshToken = "refreshToken";
        [BindingImpl (BindingImplOptions.GeneratedCode | BindingImplOptions.Optimizable)]
        const string selResource = "resource";
        [BindingImpl (BindingImplOptions.GeneratedCode | BindingImplOptions.Optimizable)]
        const string selSessionKey = "sessionKey";
        [BindingImpl (BindingImplOptions.GeneratedCode | BindingImplOptions.Optimizable)]
        const string selSetAccessToken_ = "setAccessToken:";
        [BindingImpl (BindingImplOptions.GeneratedCode | BindingImplOptions.Optimizable)]
        const string selSetAccessTokenType_ = "setAccessTokenType:";
        [BindingImpl (BindingImplOptions.GeneratedCode | BindingImplOptions.Optimizable)]
        const string selSetAuthority_ = "setAuthority:";
        [BindingImpl (BindingImplOptions.GeneratedCode | BindingImplOptions.Optimizable)]
        const string selSetClientId_ = "setClientId:";
        [BindingImpl (BindingImplOptions.GeneratedCode | BindingImplOptions.Optimizable)]
        const string selSetExpiresOn_ = "setExpiresOn:";
        [BindingImpl (BindingImplOptions.GeneratedCode | BindingImplOptions.Optimizable)]
        const string selSetFamilyId_ = "setFamilyId:";
        [BindingImpl (BindingImplOptions.GeneratedCode | BindingImplOptions.Optimizable)]
        const string selSetRefreshToken_ = "setRefreshToken:";
        [BindingImpl (BindingImplOptions.GeneratedCode | BindingImplOptions.Optimizable)]
        const string selSetResource_ = "setResource:";
        [BindingImpl (BindingImplOptions.GeneratedCode | BindingImplOptions.Optimizable)]
        const string selSetSessionKey_ = "setSessionKey:";
        [BindingImpl (BindingImplOptions.GeneratedCode | BindingImplOptions.Optimizable)]
        const string selSetUserInformation_ = "setUserInformation:";
        [BindingImpl (BindingImplOptions.GeneratedCode | BindingImplOptions.Optimizable)]
        const string selTombstone = "tombstone";
        [BindingImpl (BindingImplOptions.GeneratedCode | BindingImplOptions.Optimizable)]
        const string selUserInformation = "userInformation";

        /// <summary>
        /// Native class pointer, looked up by name once when the type initializes and shared by
        /// every instance.
        /// </summary>
        [BindingImpl (BindingImplOptions.GeneratedCode | BindingImplOptions.Optimizable)]
        static readonly IntPtr class_ptr = Class.GetHandle ("ADTokenCacheItem");

        /// <summary>
        /// Lets the base object allocate and identify instances by the cached native class rather
        /// than by a class derived from the managed type name.
        /// </summary>
        public override IntPtr ClassHandle { get { return class_ptr; } }

        /// <summary>
        /// Creates a new native instance. The NSObjectFlag.Empty base call leaves the native object
        /// uninitialized, so init is sent in this body and nowhere else.
        /// </summary>
        [BindingImpl (BindingImplOptions.GeneratedCode | BindingImplOptions.Optimizable)]
        [Export ("init")]
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public ADTokenCacheItem() : base(NSObjectFlag.Empty)
        {
            // True when the runtime type is declared in the same assembly as the Messaging
            // helpers, which holds for this class itself. A subclass from another assembly gets
            // false, and its calls are routed to the native superclass.
            IsDirectBinding = GetType ().Assembly == global::ApiDefinition.Messaging.this_assembly;
            if (IsDirectBinding) {
                // Direct case: init goes to the object's own handle, and InitializeHandle adopts
                // the pointer that init returns, with the selector name given for its error
                // reporting.
                InitializeHandle (global::ApiDefinition.Messaging.IntPtr_objc_msgSend (this.Handle, Selector.GetHandle ("init")), "init");
            } else {
                // Subclass case: init is sent to SuperHandle through objc_msgSendSuper, so the
                // native superclass's init runs instead of dispatching back to a managed override
                // of the same selector.
                InitializeHandle (global::ApiDefinition.Messaging.IntPtr_objc_msgSendSuper (this.SuperHandle, Selector.GetHandle ("init")), "init");
            }
        }

        /// <summary>
        /// Rebuilds an instance from an archive produced by EncodeTo, by sending initWithCoder:
        /// with the coder's handle. It is marked as the designated initializer that subclass
        /// initializers chain to. A null coder is not checked and fails at coder.Handle with a
        /// NullReferenceException rather than an ArgumentNullException.
        /// </summary>
        [BindingImpl (BindingImplOptions.GeneratedCode | BindingImplOptions.Optimizable)]
        [Export ("initWithCoder:")]
        [DesignatedInitializer]
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public ADTokenCacheItem(NSCoder coder) : base(NSObjectFlag.Empty)
        {
            // The flag must be set before the branch below reads it, since it decides where
            // initWithCoder: is sent.
            IsDirectBinding = GetType ().Assembly == global::ApiDefinition.Messaging.this_assembly;
            if (IsDirectBinding) {
                // The coder handle travels as a plain pointer argument, and the returned pointer
                // becomes this object's handle.
                InitializeHandle (global::ApiDefinition.Messaging.IntPtr_objc_msgSend_IntPtr (this.Handle, Selector.GetHandle ("initWithCoder:"), coder.Handle), "initWithCoder:");
            } else {
                InitializeHandle (global::ApiDefinition.Messaging.IntPtr_objc_msgSendSuper_IntPtr (this.SuperHandle, Selector.GetHandle ("initWithCoder:"), coder.Handle), "initWithCoder:");
            }
        }

        /// <summary>
        /// For subclasses that perform their own native initialization: the flag goes to the base,
        /// no message is sent, and only the direct-binding flag is recorded.
        /// </summary>
        [BindingImpl (BindingImplOptions.GeneratedCode | BindingImplOptions.Optimizable)]
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        protected ADTokenCacheItem (NSObjectFlag t) : base (t)
        {
            IsDirectBinding = GetType ().Assembly == global::ApiDefinition.Messaging.this_assembly;
        }

        /// <summary>
        /// Wraps a native pointer that already exists, such as one returned to Runtime.GetNSObject
        /// by a getter. No init is sent, so the pointer must refer to an already initialized
        /// object.
        /// </summary>
        [BindingImpl (BindingImplOptions.GeneratedCode | BindingImplOptions.Optimizable)]
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        protected internal ADTokenCacheItem (IntPtr handle) : base (handle)
        {
            // The flag is still computed here, so a wrapper adopted from a pointer routes its
            // calls the same way as one built by the other constructors.
            IsDirectBinding = GetType ().Assembly == global::ApiDefinition.Messaging.this_assembly;
        }

        /// <summary>
        /// Selector pointers are resolved once per type and reused by every call, so no name lookup
        /// happens on each message send.
        /// </summary>
        [BindingImpl (BindingImplOptions.GeneratedCode | BindingImplOptions.Optimizable)]
        static readonly IntPtr selCopyWithZone_Handle = Selector.GetHandle ("copyWithZone:");

        /// <summary>
        /// Copies the item by sending copyWithZone: with the zone's handle, then wraps the returned
        /// pointer with Runtime.GetNSObject. That call reuses an existing managed wrapper for the
        /// pointer when there is one. The result is typed as NSObject, so callers cast it to
        /// ADTokenCacheItem themselves.
        /// </summary>
        [Export ("copyWithZone:")]
        [BindingImpl (BindingImplOptions.GeneratedCode | BindingImplOptions.Optimizable)]
        [Preserve (Conditional = true)]
        public virtual unsafe NSObject Copy (NSZone zone)
        {
            // A null zone is rejected before any native call, and the exception carries the
            // parameter name.
            if (zone == null)
                throw new ArgumentNullException ("zone");
            // IsDirectBinding was fixed at construction and chooses between sending to this object
            // and sending to its native superclass.
            if (IsDirectBinding) {
                // Both ARM64 arms issue the same send, so the result does not depend on the
                // calling convention. The same holds in every member below.
                if (Runtime.IsARM64CallingConvention) {
                    return Runtime.GetNSObject<NSObject> (global::ApiDefinition.Messaging.IntPtr_objc_msgSend_IntPtr (this.Handle, selCopyWithZone_Handle, zone.Handle));
                } else {
                    return Runtime.GetNSObject<NSObject> (global::ApiDefinition.Messaging.IntPtr_objc_msgSend_IntPtr (this.Handle, selCopyWithZone_Handle, zone.Handle));
                }
            } else {
                // Objects that are not direct send to SuperHandle, so a managed subclass that
                // overrides Copy and calls the base reaches the native implementation rather than
                // itself.
                if (Runtime.IsARM64CallingConvention) {
                    return Runtime.GetNSObject<NSObject> (global::ApiDefinition.Messaging.IntPtr_objc_msgSendSuper_IntPtr (this.SuperHandle, selCopyWithZone_Handle, zone.Handle));
                } else {
                    return Runtime.GetNSObject<NSObject> (global::ApiDefinition.Messaging.IntPtr_objc_msgSendSuper_IntPtr (this.SuperHandle, selCopyWithZone_Handle, zone.Handle));
                }
            }
        }

        [BindingImpl (BindingImplOptions.GeneratedCode | BindingImplOptions.Optimizable)]
        static readonly IntPtr selEncodeWithCoder_Handle = Selector.GetHandle ("encodeWithCoder:");

        /// <summary>
        /// Writes this item into an archive by sending encodeWithCoder:. It is the counterpart of
        /// the NSCoder constructor, which reads the item back through initWithCoder:.
        /// </summary>
        [Export ("encodeWithCoder:")]
        [BindingImpl (BindingImplOptions.GeneratedCode | BindingImplOptions.Optimizable)]
        [Preserve (Conditional = true)]
        public virtual unsafe void EncodeTo (NSCoder encoder)
        {
            // Null is caught here so that no native send ever receives a zero coder handle from
            // this method.
            if (encoder == null)
                throw new ArgumentNullException ("encoder");
            // The handle is read once, after the null check, and reused by whichever of the four
            // sends runs.
            var encoder__handle__ = encoder.Handle;
            if (IsDirectBinding) {
                if (Runtime.IsARM64CallingConvention) {
                    global::ApiDefinition.Messaging.void_objc_msgSend_IntPtr (this.Handle, selEncodeWithCoder_Handle, encoder__handle__);
                } else {
                    global::ApiDefinition.Messaging.void_objc_msgSend_IntPtr (this.Handle, selEncodeWithCoder_Handle, encoder__handle__);
                }
            } else {
                if (Runtime.IsARM64CallingConvention) {
                    global::ApiDefinition.Messaging.void_objc_msgSendSuper_IntPtr (this.SuperHandle, selEncodeWithCoder_Handle, encoder__handle__);
                } else {
                    global::ApiDefinition.Messaging.void_objc_msgSendSuper_IntPtr (this.SuperHandle, selEncodeWithCoder_Handle, encoder__handle__);
                }
            }
            // Keeps the managed coder reachable until the native send has returned. Without it, a
            // collection during the call could finalize the wrapper and release the native coder
            // while its raw handle is still in use.
            GC.KeepAlive (encoder);
        }

        /// <summary>
        /// Cached selector for the native user comparison below.
        /// </summary>
        [BindingImpl (BindingImplOptions.GeneratedCode | BindingImplOptions.Optimizable)]
        static readonly IntPtr selIsSameUser_Handle = Selector.GetHandle ("isSameUser:");

        /// <summary>
        /// Asks the native item whether other belongs to the same user. The comparison runs
        /// natively, and only its bool result comes back. A null other throws ArgumentNullException
        /// before any send.
        /// </summary>
        [Export ("isSameUser:")]
        [BindingImpl (BindingImplOptions.GeneratedCode | BindingImplOptions.Optimizable)]
        public virtual unsafe bool IsSameUser (ADTokenCacheItem other)
        {
            if (other == null)
                throw new ArgumentNullException ("other");
            // The raw handle is taken once, so only the pointer, not the managed wrapper, is
            // passed to the send.
            var other__handle__ = other.Handle;
            bool retval;
            // The result goes into retval instead of being returned directly, so that GC.KeepAlive
            // can run after the send and before the method returns.
            if (IsDirectBinding) {
                if (Runtime.IsARM64CallingConvention) {
                    retval = global::ApiDefinition.Messaging.bool_objc_msgSend_IntPtr (this.Handle, selIsSameUser_Handle, other__handle__);
                } else {
                    retval = global::ApiDefinition.Messaging.bool_objc_msgSend_IntPtr (this.Handle, selIsSameUser_Handle, other__handle__);
                }
            } else {
                if (Runtime.IsARM64CallingConvention) {
                    retval = global::ApiDefinition.Messaging.bool_objc_msgSendSuper_IntPtr (this.SuperHandle, selIsSameUser_Handle, other__handle__);
                } else {
                    retval = global::ApiDefinition.Messaging.bool_objc_msgSendSuper_IntPtr (this.SuperHandle, selIsSameUser_Handle, other__handle__);
                }
            }
            // As in EncodeTo, other must stay alive until the native comparison has read its
            // handle.
            GC.KeepAlive (other);
            return retval;
        }

		/// <summary>
		/// Getter and setter selectors are cached separately, one static handle for each direction
		/// of the property.
		/// </summary>
		[BindingImpl (BindingImplOptions.GeneratedCode | BindingImplOptions.Optimizable)]
		static readonly IntPtr selAccessTokenHandle = Selector.GetHandle ("accessToken");

		[BindingImpl (BindingImplOptions.GeneratedCode | BindingImplOptions.Optimizable)]
		static readonly IntPtr selSetAccessToken_Handle = Selector.GetHandle ("setAccessToken:");

		/// <summary>
		/// Access token string. The getter turns the returned native string pointer into a managed
		/// string. The setter builds a temporary native string, sends it, and releases its own
		/// reference afterwards.
		/// </summary>
		[BindingImpl (BindingImplOptions.GeneratedCode | BindingImplOptions.Optimizable)]
		public virtual unsafe string AccessToken {
			[Export ("accessToken")]
			get {
				// The getter needs no cleanup: CFString.FromHandle only reads the returned pointer
				// and creates no reference that this code would have to release.
				if (IsDirectBinding) {
					if (Runtime.IsARM64CallingConvention) {
						return CFString.FromHandle (global::ApiDefinition.Messaging.IntPtr_objc_msgSend (this.Handle, selAccessTokenHandle));
					} else {
						return CFString.FromHandle (global::ApiDefinition.Messaging.IntPtr_objc_msgSend (this.Handle, selAccessTokenHandle));
					}
				} else {
					if (Runtime.IsARM64CallingConvention) {
						return CFString.FromHandle (global::ApiDefinition.Messaging.IntPtr_objc_msgSendSuper (this.SuperHandle, selAccessTokenHandle));
					} else {
						return CFString.FromHandle (global::ApiDefinition.Messaging.IntPtr_objc_msgSendSuper (this.SuperHandle, selAccessTokenHandle));
					}
				}
			}
			// Unlike the Authority setter, this setter has no null check, so a null value goes
			// straight to CFString.CreateNative and then to the send.
			[Export ("setAccessToken:")]
			set {
				 // The temporary native string is created before the try, so the finally only ever
				 // releases a value that was actually created.
				 var native_value = CFString.CreateNative (value);
				// The try ensures that the temporary native string is released even when the
				// message send throws.
				try {
					if (IsDirectBinding) {
						if (Runtime.IsARM64CallingConvention) {
							global::ApiDefinition.Messaging.void_objc_msgSend_IntPtr (this.Handle, selSetAccessToken_Handle, native_value);
						} else {
							global::ApiDefinition.Messaging.void_objc_msgSend_IntPtr (this.Handle, selSetAccessToken_Handle, native_value);
						}
					} else {
						if (Runtime.IsARM64CallingConvention) {
							global::ApiDefinition.Messaging.void_objc_msgSendSuper_IntPtr (this.SuperHandle, selSetAccessToken_Handle, native_value);
						} else {
							global::ApiDefinition.Messaging.void_objc_msgSendSuper_IntPtr (this.SuperHandle, selSetAccessToken_Handle, native_value);
						}
					}
				} finally {
					// Drops the reference created by CreateNative, so each assignment leaves no
					// extra native reference behind.
					CFString.ReleaseNative (native_value);
				}
			}
		}

		/// <summary>
		/// Cached getter selector for the token type string.
		/// </summary>
		[BindingImpl (BindingImplOptions.GeneratedCode | BindingImplOptions.Optimizable)]
		static readonly IntPtr selAccessTokenTypeHandle = Selector.GetHandle ("accessTokenType");

		[BindingImpl (BindingImplOptions.GeneratedCode | BindingImplOptions.Optimizable)]
		static readonly IntPtr selSetAccessTokenType_Handle = Selector.GetHandle ("setAccessTokenType:");

		/// <summary>
		/// Token type string, converted the same way as AccessToken: a native string is read on
		/// get, and a temporary native string is created and released on set.
		/// </summary>
		[BindingImpl (BindingImplOptions.GeneratedCode | BindingImplOptions.Optimizable)]
		public virtual unsafe string AccessTokenType {
			[Export ("accessTokenType")]
			get {
				if (IsDirectBinding) {
					if (Runtime.IsARM64CallingConvention) {
						return CFString.FromHandle (global::ApiDefinition.Messaging.IntPtr_objc_msgSend (this.Handle, selAccessTokenTypeHandle));
					} else {
						return CFString.FromHandle (global::ApiDefinition.Messaging.IntPtr_objc_msgSend (this.Handle, selAccessTokenTypeHandle));
					}
				} else {
					if (Runtime.IsARM64CallingConvention) {
						return CFString.FromHandle (global::ApiDefinition.Messaging.IntPtr_objc_msgSendSuper (this.SuperHandle, selAccessTokenTypeHandle));
					} else {
						return CFString.FromHandle (global::ApiDefinition.Messaging.IntPtr_objc_msgSendSuper (this.SuperHandle, selAccessTokenTypeHandle));
					}
				}
			}
			[Export ("setAccessTokenType:")]
			set {
				 // Example: assigning "Bearer" creates a native string, sends setAccessTokenType:
				 // with it on one of the four paths, then releases it in the finally below.
				 var native_value = CFString.CreateNative (value);
				try {
					if (IsDirectBinding) {
						if (Runtime.IsARM64CallingConvention) {
							global::ApiDefinition.Messaging.void_objc_msgSend_IntPtr (this.Handle, selSetAccessTokenType_Handle, native_value);
						} else {
							global::ApiDefinition.Messaging.void_objc_msgSend_IntPtr (this.Handle, selSetAccessTokenType_Handle, native_value);
						}
					} else {
						if (Runtime.IsARM64CallingConvention) {
							global::ApiDefinition.Messaging.void_objc_msgSendSuper_IntPtr (this.SuperHandle, selSetAccessTokenType_Handle, native_value);
						} else {
							global::ApiDefinition.Messaging.void_objc_msgSendSuper_IntPtr (this.SuperHandle, selSetAccessTokenType_Handle, native_value);
						}
					}
				} finally {
					CFString.ReleaseNative (native_value);
				}
			}
		}

		/// <summary>
		/// Cached getter selector for the authority string.
		/// </summary>
		[BindingImpl (BindingImplOptions.GeneratedCode | BindingImplOptions.Optimizable)]
		static readonly IntPtr selAuthorityHandle = Selector.GetHandle ("authority");

		[BindingImpl (BindingImplOptions.GeneratedCode | BindingImplOptions.Optimizable)]
		static readonly IntPtr selSetAuthority_Handle = Selector.GetHandle ("setAuthority:");

		/// <summary>
		/// Authority string. Its getter behaves like the other string getters, but its setter is
		/// the only string setter here that refuses null.
		/// </summary>
		[BindingImpl (BindingImplOptions.GeneratedCode | BindingImplOptions.Optimizable)]
		public virtual unsafe string Authority {
			[Export ("authority")]
			get {
				if (IsDirectBinding) {
					if (Runtime.IsARM64CallingConvention) {
						return CFString.FromHandle (global::ApiDefinition.Messaging.IntPtr_objc_msgSend (this.Handle, selAuthorityHandle));
					} else {
						return CFString.FromHandle (global::ApiDefinition.Messaging.IntPtr_objc_msgSend (this.Handle, selAuthorityHandle));
					}
				} else {
					if (Runtime.IsARM64CallingConvention) {
						return CFString.FromHandle (global::ApiDefinition.Messaging.IntPtr_objc_msgSendSuper (this.SuperHandle, selAuthorityHandle));
					} else {
						return CFString.FromHandle (global::ApiDefinition.Messaging.IntPtr_objc_msgSendSuper (this.SuperHandle, selAuthorityHandle));
					}
				}
			}
			[Export ("setAuthority:")]
			set {
				// Null is rejected with ArgumentNullException before any native string is created,
				// so that path needs no release.
				if (value == null)
					throw new ArgumentNullException ("value");
				 // Example: Authority = null throws at once and leaves the native value as it was,
				 // whereas ClientId = null passes the check-free path through CreateNative and the
				 // send.
				 var native_value = CFString.CreateNative (value);
				try {
					if (IsDirectBinding) {
						if (Runtime.IsARM64CallingConvention) {
							global::ApiDefinition.Messaging.void_objc_msgSend_IntPtr (this.Handle, selSetAuthority_Handle, native_value);
						} else {
							global::ApiDefinition.Messaging.void_objc_msgSend_IntPtr (this.Handle, selSetAuthority_Handle, native_value);
						}
					} else {
						if (Runtime.IsARM64CallingConvention) {
							global::ApiDefinition.Messaging.void_objc_msgSendSuper_IntPtr (this.SuperHandle, selSetAuthority_Handle, native_value);
						} else {
							global::ApiDefinition.Messaging.void_objc_msgSendSuper_IntPtr (this.SuperHandle, selSetAuthority_Handle, native_value);
						}
					}
				} finally {
					CFString.ReleaseNative (native_value);
				}
			}
		}

		/// <summary>
		/// Cached getter selector for the client id string.
		/// </summary>
		[BindingImpl (BindingImplOptions.GeneratedCode | BindingImplOptions.Optimizable)]
		static readonly IntPtr selClientIdHandle = Selector.GetHandle ("clientId");

		[BindingImpl (BindingImplOptions.GeneratedCode | BindingImplOptions.Optimizable)]
		static readonly IntPtr selSetClientId_Handle = Selector.GetHandle ("setClientId:");

		/// <summary>
		/// Client id string. It has the same conversion and release pattern as AccessToken,
		/// including passing null through unchecked on set.
		/// </summary>
		[BindingImpl (BindingImplOptions.GeneratedCode | BindingImplOptions.Optimizable)]
		public virtual unsafe string ClientId {
			[Export ("clientId")]
			get {
				if (IsDirectBinding) {
					if (Runtime.IsARM64CallingConvention) {
						return CFString.FromHandle (global::ApiDefinition.Messaging.IntPtr_objc_msgSend (this.Handle, selClientIdHandle));
					} else {
						return CFString.FromHandle (global::ApiDefinition.Messaging.IntPtr_objc_msgSend (this.Handle, selClientIdHandle));
					}
				} else {
					if (Runtime.IsARM64CallingConvention) {
						return CFString.FromHandle (global::ApiDefinition.Messaging.IntPtr_objc_msgSendSuper (this.SuperHandle, selClientIdHandle));
					} else {
						return CFString.FromHandle (global::ApiDefinition.Messaging.IntPtr_objc_msgSendSuper (this.SuperHandle, selClientIdHandle));
					}
				}
			}
			[Export ("setClientId:")]
			set {
				 // The native string exists only for the duration of this setter and is released
				 // in the finally.
				 var native_value = CFString.CreateNative (value);
				try {
					if (IsDirectBinding) {
						if (Runtime.IsARM64CallingConvention) {
							global::ApiDefinition.Messaging.void_objc_msgSend_IntPtr (this.Handle, selSetClientId_Handle, native_value);
						} else {
							global::ApiDefinition.Messaging.void_objc_msgSend_IntPtr (this.Handle, selSetClientId_Handle, native_value);
						}
					} else {
						if (Runtime.IsARM64CallingConvention) {
							global::ApiDefinition.Messaging.void_objc_msgSendSuper_IntPtr (this.SuperHandle, selSetClientId_Handle, native_value);
						} else {
							global::ApiDefinition.Messaging.void_objc_msgSendSuper_IntPtr (this.SuperHandle, selSetClientId_Handle, native_value);
						}
					}
				} finally {
					CFString.ReleaseNative (native_value);
				}
			}
		}

		/// <summary>
		/// Cached getter selector for the expiry date.
		/// </summary>
		[BindingImpl (BindingImplOptions.GeneratedCode | BindingImplOptions.Optimizable)]
		static readonly IntPtr selExpiresOnHandle = Selector.GetHandle ("expiresOn");

		[BindingImpl (BindingImplOptions.GeneratedCode | BindingImplOptions.Optimizable)]
		static readonly IntPtr selSetExpiresOn_Handle = Selector.GetHandle ("setExpiresOn:");

		/// <summary>
		/// Expiry date as an NSDate. The getter wraps the returned pointer with
		/// Runtime.GetNSObject, which yields null when the native getter returns nil.
		/// </summary>
		[BindingImpl (BindingImplOptions.GeneratedCode | BindingImplOptions.Optimizable)]
		public virtual unsafe NSDate ExpiresOn {
			// ArgumentSemantic.Copy records that the native property copies the date it is given,
			// so later changes to the caller's object do not reach the stored value.
			[Export ("expiresOn", ArgumentSemantic.Copy)]
			get {
				// No string conversion happens here: the date stays a native object, and only its
				// managed wrapper is looked up or created.
				NSDate retval;
				if (IsDirectBinding) {
					if (Runtime.IsARM64CallingConvention) {
						retval = Runtime.GetNSObject<NSDate> (global::ApiDefinition.Messaging.IntPtr_objc_msgSend (this.Handle, selExpiresOnHandle));
					} else {
						retval = Runtime.GetNSObject<NSDate> (global::ApiDefinition.Messaging.IntPtr_objc_msgSend (this.Handle, selExpiresOnHandle));
					}
				} else {
					if (Runtime.IsARM64CallingConvention) {
						retval = Runtime.GetNSObject<NSDate> (global::ApiDefinition.Messaging.IntPtr_objc_msgSendSuper (this.SuperHandle, selExpiresOnHandle));
					} else {
						retval = Runtime.GetNSObject<NSDate> (global::ApiDefinition.Messaging.IntPtr_objc_msgSendSuper (this.SuperHandle, selExpiresOnHandle));
					}
				}
				return retval;
			}
			[Export ("setExpiresOn:", ArgumentSemantic.Copy)]
			set {
				// GetHandle on a null NSDate yields a zero handle, so assigning null sends nil
				// instead of throwing. Object-typed setters need no release step, because no
				// temporary native object is created.
				var value__handle__ = value.GetHandle ();
				if (IsDirectBinding) {
					if (Runtime.IsARM64CallingConvention) {
						global::ApiDefinition.Messaging.void_objc_msgSend_IntPtr (this.Handle, selSetExpiresOn_Handle, value__handle__);
					} else {
						global::ApiDefinition.Messaging.void_objc_msgSend_IntPtr (this.Handle, selSetExpiresOn_Handle, value__handle__);
					}
				} else {
					if (Runtime.IsARM64CallingConvention) {
						global::ApiDefinition.Messaging.void_objc_msgSendSuper_IntPtr (this.SuperHandle, selSetExpiresOn_Handle, value__handle__);
					} else {
						global::ApiDefinition.Messaging.void_objc_msgSendSuper_IntPtr (this.SuperHandle, selSetExpiresOn_Handle, value__handle__);
					}
				}
			}
		}

		/// <summary>
		/// Cached getter selector for the family id string.
		/// </summary>
		[BindingImpl (BindingImplOptions.GeneratedCode | BindingImplOptions.Optimizable)]
		static readonly IntPtr selFamilyIdHandle = Selector.GetHandle ("familyId");

		[BindingImpl (BindingImplOptions.GeneratedCode | BindingImplOptions.Optimizable)]
		static readonly IntPtr selSetFamilyId_Handle = Selector.GetHandle ("setFamilyId:");

		/// <summary>
		/// Family id string, handled like the other unchecked string properties: converted on read,
		/// and a temporary native string created and released on write.
		/// </summary>
		[BindingImpl (BindingImplOptions.GeneratedCode | BindingImplOptions.Optimizable)]
		public virtual unsafe string FamilyId {
			[Export ("familyId")]
			get {
				if (IsDirectBinding) {
					if (Runtime.IsARM64CallingConvention) {
						return CFString.FromHandle (global::ApiDefinition.Messaging.IntPtr_objc_msgSend (this.Handle, selFamilyIdHandle));
					} else {
						return CFString.FromHandle (global::ApiDefinition.Messaging.IntPtr_objc_msgSend (this.Handle, selFamilyIdHandle));
					}
				} else {
					if (Runtime.IsARM64CallingConvention) {
						return CFString.FromHandle (global::ApiDefinition.Messaging.IntPtr_objc_msgSendSuper (this.SuperHandle, selFamilyIdHandle));
					} else {
						return CFString.FromHandle (global::ApiDefinition.Messaging.IntPtr_objc_msgSendSuper (this.SuperHandle, selFamilyIdHandle));
					}
				}
			}
			[Export ("setFamilyId:")]
			set {
				 // Example: assigning a value runs CreateNative, one send, then ReleaseNative,
				 // whichever of the four paths is taken.
				 var native_value = CFString.CreateNative (value);
				try {
					if (IsDirectBinding) {
						if (Runtime.IsARM64CallingConvention) {
							global::ApiDefinition.Messaging.void_objc_msgSend_IntPtr (this.Handle, selSetFamilyId_Handle, native_value);
						} else {
							global::ApiDefinition.Messaging.void_objc_msgSend_IntPtr (this.Handle, selSetFamilyId_Handle, native_value);
						}
					} else {
						if (Runtime.IsARM64CallingConvention) {
							global::ApiDefinition.Messaging.void_objc_msgSendSuper_IntPtr (this.SuperHandle, selSetFamilyId_Handle, native_value);
						} else {
							global::ApiDefinition.Messaging.void_objc_msgSendSuper_IntPtr (this.SuperHandle, selSetFamilyId_Handle, native_value);
						}
					}
				} finally {
					CFString.ReleaseNative (native_value);
				}
			}
		}

		/// <summary>
		/// Cached selector for the read-only empty-user flag.
		/// </summary>
		[BindingImpl (BindingImplOptions.GeneratedCode | BindingImplOptions.Optimizable)]
		static readonly IntPtr selIsEmptyUserHandle = Selector.GetHandle ("isEmptyUser");

		/// <summary>
		/// Read-only flag computed by the native object on each access. No setter is bound, and the
		/// bool comes straight from the message send.
		/// </summary>
		[BindingImpl (BindingImplOptions.GeneratedCode | BindingImplOptions.Optimizable)]
		public virtual unsafe bool IsEmptyUser {
			[Export ("isEmptyUser")]
			get {
				if (IsDirectBinding) {
					if (Runtime.IsARM64CallingConvention) {
						// The Messaging helper already returns a managed bool, so the value is
						// returned without conversion or cleanup.
						return global::ApiDefinition.Messaging.bool_objc_msgSend (this.Handle, selIsEmptyUserHandle);
					} else {
						return global::ApiDefinition.Messaging.bool_objc_msgSend (this.Handle, selIsEmptyUserHandle);
					}
				} else {
					if (Runtime.IsARM64CallingConvention) {
						// A subclass reading this property reaches the native superclass's
						// isEmptyUser rather than its own override.
						return global::ApiDefinition.Messaging.bool_objc_msgSendSuper (this.SuperHandle, selIsEmptyUserHandle);
					} else {
						return global::ApiDefinition.Messaging.bool_objc_msgSendSuper (this.SuperHandle, selIsEmptyUserHandle);
					}
				}
			}
		}

		/// <summary>
		/// Cached selector for the read-only expiry check.
		/// </summary>
		[BindingImpl (BindingImplOptions.GeneratedCode | BindingImplOptions.Optimizable)]
		static readonly IntPtr selIsExpiredHandle = Selector.GetHandle ("isExpired");

		/// <summary>
		/// Read-only expiry flag. Nothing is cached on the managed side, so each read sends
		/// isExpired again and returns whatever the native object answers at that moment.
		/// </summary>
		[BindingImpl (BindingImplOptions.GeneratedCode | BindingImplOptions.Optimizable)]
		public virtual unsafe bool IsExpired {
			[Export ("isExpired")]
			get {
				if (IsDirectBinding) {
					if (Runtime.IsARM64CallingConvention) {
						return global::ApiDefinition.Messaging.bool_objc_msgSend (this.Handle, selIsExpiredHandle);
					} else {
						return global::ApiDefinition.Messaging.bool_objc_msgSend (this.Handle, selIsExpiredHandle);
					}
				} else {
					if (Runtime.IsARM64CallingConvention) {
						return global::ApiDefinition.Messaging.bool_objc_msgSendSuper (this.SuperHandle, selIsExpiredHandle);
					} else {
						return global::ApiDefinition.Messaging.bool_objc_msgSendSuper (this.SuperHandle, selIsExpiredHandle);
					}
				}
			}
		}

		/// <summary>
		/// Cached selector for the read-only refresh-token kind flag.
		/// </summary>
		[BindingImpl (BindingImplOptions.GeneratedCode | BindingImplOptions.Optimizable)]
		static readonly IntPtr selIsMultiResourceRefreshTokenHandle = Selector.GetHandle ("isMultiResourceRefreshToken");

		/// <summary>
		/// Read-only flag answered natively. It follows the same direct or superclass routing as
		/// the other bool getters and has no setter.
		/// </summary>
		[BindingImpl (BindingImplOptions.GeneratedCode | BindingImplOptions.Optimizable)]
		public virtual unsafe bool IsMultiResourceRefreshToken {
			[Export ("isMultiResourceRefreshToken")]
			get {
				if (IsDirectBinding) {
					if (Runtime.IsARM64CallingConvention) {
						return global::ApiDefinition.Messaging.bool_objc_msgSend (this.Handle, selIsMultiResourceRefreshTokenHandle);
					} else {
						return global::ApiDefinition.Messaging.bool_objc_msgSend (this.Handle, selIsMultiResourceRefreshTokenHandle);
					}
				} else {
					if (Runtime.IsARM64CallingConvention) {
						return global::ApiDefinition.Messaging.bool_objc_msgSendSuper (this.SuperHandle, selIsMultiResourceRefreshTokenHandle);
					} else {
						return global::ApiDefinition.Messaging.bool_objc_msgSendSuper (this.SuperHandle, selIsMultiResourceRefreshTokenHandle);
					}
				}
			}
		}

		/// <summary>
		/// Cached getter selector for the refresh token string.
		/// </summary>
		[BindingImpl (BindingImplOptions.GeneratedCode | BindingImplOptions.Optimizable)]
		static readonly IntPtr selRefreshTokenHandle = Selector.GetHandle ("refreshToken");

		[BindingImpl (BindingImplOptions.GeneratedCode | BindingImplOptions.Optimizable)]
		static readonly IntPtr selSetRefreshToken_Handle = Selector.GetHandle ("setRefreshToken:");

		/// <summary>
		/// Refresh token string, with the same read conversion and temporary-string write pattern
		/// as AccessToken, and no null check on set.
		/// </summary>
		[BindingImpl (BindingImplOptions.GeneratedCode | BindingImplOptions.Optimizable)]
		public virtual unsafe string RefreshToken {
			[Export ("refreshToken")]
			get {
				if (IsDirectBinding) {
					if (Runtime.IsARM64CallingConvention) {
						return CFString.FromHandle (global::ApiDefinition.Messaging.IntPtr_objc_msgSend (this.Handle, selRefreshTokenHandle));
					} else {
						return CFString.FromHandle (global::ApiDefinition.Messaging.IntPtr_objc_msgSend (this.Handle, selRefreshTokenHandle));
					}
				} else {
					if (Runtime.IsARM64CallingConvention) {
						return CFString.FromHandle (global::ApiDefinition.Messaging.IntPtr_objc_msgSendSuper (this.SuperHandle, selRefreshTokenHandle));
					} else {
						return CFString.FromHandle (global::ApiDefinition.Messaging.IntPtr_objc_msgSendSuper (this.SuperHandle, selRefreshTokenHandle));
					}
				}
			}
			[Export ("setRefreshToken:")]
			set {
				 // The native copy of the managed string is owned by this setter until the finally
				 // below releases it.
				 var native_value = CFString.CreateNative (value);
				try {
					if (IsDirectBinding) {
						if (Runtime.IsARM64CallingConvention) {
							global::ApiDefinition.Messaging.void_objc_msgSend_IntPtr (this.Handle, selSetRefreshToken_Handle, native_value);
						} else {
							global::ApiDefinition.Messaging.void_objc_msgSend_IntPtr (this.Handle, selSetRefreshToken_Handle, native_value);
						}
					} else {
						if (Runtime.IsARM64CallingConvention) {
							global::ApiDefinition.Messaging.void_objc_msgSendSuper_IntPtr (this.SuperHandle, selSetRefreshToken_Handle, native_value);
						} else {
							global::ApiDefinition.Messaging.void_objc_msgSendSuper_IntPtr (this.SuperHandle, selSetRefreshToken_Handle, native_value);
						}
					}
				} finally {
					CFString.ReleaseNative (native_value);
				}
			}
		}

		/// <summary>
		/// Cached getter selector for the resource string.
		/// </summary>
		[BindingImpl (BindingImplOptions.GeneratedCode | BindingImplOptions.Optimizable)]
		static readonly IntPtr selResourceHandle = Selector.GetHandle ("resource");

		[BindingImpl (BindingImplOptions.GeneratedCode | BindingImplOptions.Optimizable)]
		static readonly IntPtr selSetResource_Handle = Selector.GetHandle ("setResource:");

		/// <summary>
		/// Resource string. The getter converts the native string, and the setter wraps the value
		/// in a temporary native string that is released after the send.
		/// </summary>
		[BindingImpl (BindingImplOptions.GeneratedCode | BindingImplOptions.Optimizable)]
		public virtual unsafe string Resource {
			[Export ("resource")]
			get {
				if (IsDirectBinding) {
					if (Runtime.IsARM64CallingConvention) {
						return CFString.FromHandle (global::ApiDefinition.Messaging.IntPtr_objc_msgSend (this.Handle, selResourceHandle));
					} else {
						return CFString.FromHandle (global::ApiDefinition.Messaging.IntPtr_objc_msgSend (this.Handle, selResourceHandle));
					}
				} else {
					if (Runtime.IsARM64CallingConvention) {
						return CFString.FromHandle (global::ApiDefinition.Messaging.IntPtr_objc_msgSendSuper (this.SuperHandle, selResourceHandle));
					} else {
						return CFString.FromHandle (global::ApiDefinition.Messaging.IntPtr_objc_msgSendSuper (this.SuperHandle, selResourceHandle));
					}
				}
			}
			[Export ("setResource:")]
			set {
				 // As with the other unchecked string setters, null is not rejected here and is
				 // handed to CreateNative as it is.
				 var native_value = CFString.CreateNative (value);
				try {
					if (IsDirectBinding) {
						if (Runtime.IsARM64CallingConvention) {
							global::ApiDefinition.Messaging.void_objc_msgSend_IntPtr (this.Handle, selSetResource_Handle, native_value);
						} else {
							global::ApiDefinition.Messaging.void_objc_msgSend_IntPtr (this.Handle, selSetResource_Handle, native_value);
						}
					} else {
						if (Runtime.IsARM64CallingConvention) {
							global::ApiDefinition.Messaging.void_objc_msgSendSuper_IntPtr (this.SuperHandle, selSetResource_Handle, native_value);
						} else {
							global::ApiDefinition.Messaging.void_objc_msgSendSuper_IntPtr (this.SuperHandle, selSetResource_Handle, native_value);
						}
					}
				} finally {
					CFString.ReleaseNative (native_value);
				}
			}
		}

		/// <summary>
		/// Cached getter selector for the session key data.
		/// </summary>
		[BindingImpl (BindingImplOptions.GeneratedCode | BindingImplOptions.Optimizable)]
		static readonly IntPtr selSessionKeyHandle = Selector.GetHandle ("sessionKey");

		[BindingImpl (BindingImplOptions.GeneratedCode | BindingImplOptions.Optimizable)]
		static readonly IntPtr selSetSessionKey_Handle = Selector.GetHandle ("setSessionKey:");

		/// <summary>
		/// Session key as raw bytes in an NSData. It is wrapped through Runtime.GetNSObject on
		/// read, which gives null for a nil reply, and passed by handle on write.
		/// </summary>
		[BindingImpl (BindingImplOptions.GeneratedCode | BindingImplOptions.Optimizable)]
		public virtual unsafe NSData SessionKey {
			// The Copy semantic on both accessors matches a native property that stores its own
			// copy of the data it receives.
			[Export ("sessionKey", ArgumentSemantic.Copy)]
			get {
				NSData retval;
				if (IsDirectBinding) {
					if (Runtime.IsARM64CallingConvention) {
						retval = Runtime.GetNSObject<NSData> (global::ApiDefinition.Messaging.IntPtr_objc_msgSend (this.Handle, selSessionKeyHandle));
					} else {
						retval = Runtime.GetNSObject<NSData> (global::ApiDefinition.Messaging.IntPtr_objc_msgSend (this.Handle, selSessionKeyHandle));
					}
				} else {
					if (Runtime.IsARM64CallingConvention) {
						retval = Runtime.GetNSObject<NSData> (global::ApiDefinition.Messaging.IntPtr_objc_msgSendSuper (this.SuperHandle, selSessionKeyHandle));
					} else {
						retval = Runtime.GetNSObject<NSData> (global::ApiDefinition.Messaging.IntPtr_objc_msgSendSuper (this.SuperHandle, selSessionKeyHandle));
					}
				}
				return retval;
			}
			[Export ("setSessionKey:", ArgumentSemantic.Copy)]
			set {
				// A null NSData becomes a zero handle through GetHandle and is sent as nil rather
				// than causing an exception.
				var value__handle__ = value.GetHandle ();
				if (IsDirectBinding) {
					if (Runtime.IsARM64CallingConvention) {
						global::ApiDefinition.Messaging.void_objc_msgSend_IntPtr (this.Handle, selSetSessionKey_Handle, value__handle__);
					} else {
						global::ApiDefinition.Messaging.void_objc_msgSend_IntPtr (this.Handle, selSetSessionKey_Handle, value__handle__);
					}
				} else {
					if (Runtime.IsARM64CallingConvention) {
						global::ApiDefinition.Messaging.void_objc_msgSendSuper_IntPtr (this.SuperHandle, selSetSessionKey_Handle, value__handle__);
					} else {
						global::ApiDefinition.Messaging.void_objc_msgSendSuper_IntPtr (this.SuperHandle, selSetSessionKey_Handle, value__handle__);
					}
				}
			}
		}

		/// <summary>
		/// Cached selector for the read-only tombstone dictionary.
		/// </summary>
		[BindingImpl (BindingImplOptions.GeneratedCode | BindingImplOptions.Optimizable)]
		static readonly IntPtr selTombstoneHandle = Selector.GetHandle ("tombstone");

		/// <summary>
		/// Read-only dictionary returned by the native item. It is wrapped with Runtime.GetNSObject
		/// and comes back as null when the native getter returns nil.
		/// </summary>
		[BindingImpl (BindingImplOptions.GeneratedCode | BindingImplOptions.Optimizable)]
		public virtual unsafe NSDictionary Tombstone {
			[Export ("tombstone")]
			get {
				// The result is collected in retval on every path and returned once at the end, as
				// in the other object getters.
				NSDictionary retval;
				if (IsDirectBinding) {
					if (Runtime.IsARM64CallingConvention) {
						retval = Runtime.GetNSObject<NSDictionary> (global::ApiDefinition.Messaging.IntPtr_objc_msgSend (this.Handle, selTombstoneHandle));
					} else {
						retval = Runtime.GetNSObject<NSDictionary> (global::ApiDefinition.Messaging.IntPtr_objc_msgSend (this.Handle, selTombstoneHandle));
					}
				} else {
					if (Runtime.IsARM64CallingConvention) {
						retval = Runtime.GetNSObject<NSDictionary> (global::ApiDefinition.Messaging.IntPtr_objc_msgSendSuper (this.SuperHandle, selTombstoneHandle));
					} else {
						retval = Runtime.GetNSObject<NSDictionary> (global::ApiDefinition.Messaging.IntPtr_objc_msgSendSuper (this.SuperHandle, selTombstoneHandle));
					}
				}
				return retval;
			}
		}

		/// <summary>
		/// Cached getter selector for the user information object.
		/// </summary>
		[BindingImpl (BindingImplOptions.GeneratedCode | BindingImplOptions.Optimizable)]
		static readonly IntPtr selUserInformationHandle = Selector.GetHandle ("userInformation");

		[BindingImpl (BindingImplOptions.GeneratedCode | BindingImplOptions.Optimizable)]
		static readonly IntPtr selSetUserInformation_Handle = Selector.GetHandle ("setUserInformation:");

		/// <summary>
		/// User details as the bound ADUserInformation type. The Retain semantic means the native
		/// item keeps a reference to the object it is given rather than a copy.
		/// </summary>
		[BindingImpl (BindingImplOptions.GeneratedCode | BindingImplOptions.Optimizable)]
		public virtual unsafe ADUserInformation UserInformation {
			[Export ("userInformation", ArgumentSemantic.Retain)]
			get {
				ADUserInformation retval;
				if (IsDirectBinding) {
					if (Runtime.IsARM64CallingConvention) {
						// Runtime.GetNSObject returns the existing managed wrapper for this
						// pointer if one exists, so repeated reads of the same native object can
						// yield the same managed instance.
						retval = Runtime.GetNSObject<ADUserInformation> (global::ApiDefinition.Messaging.IntPtr_objc_msgSend (this.Handle, selUserInformationHandle));
					} else {
						retval = Runtime.GetNSObject<ADUserInformation> (global::ApiDefinition.Messaging.IntPtr_objc_msgSend (this.Handle, selUserInformationHandle));
					}
				} else {
					if (Runtime.IsARM64CallingConvention) {
						retval = Runtime.GetNSObject<ADUserInformation> (global::ApiDefinition.Messaging.IntPtr_objc_msgSendSuper (this.SuperHandle, selUserInformationHandle));
					} else {
						retval = Runtime.GetNSObject<ADUserInformation> (global::ApiDefinition.Messaging.IntPtr_objc_msgSendSuper (this.SuperHandle, selUserInformationHandle));
					}
				}
				return retval;
			}
			[Export ("setUserInformation:", ArgumentSemantic.Retain)]
			set {
				// GetHandle turns a null value into a zero handle, so clearing the property sends
				// nil. A non-null value's handle is passed as it is, with no conversion step.
				var value__handle__ = value.GetHandle ();
				if (IsDirectBinding) {
					if (Runtime.IsARM64CallingConvention) {
						global::ApiDefinition.Messaging.void_objc_msgSend_IntPtr (this.Handle, selSetUserInformation_Handle, value__handle__);
					} else {
						global::ApiDefinition.Messaging.void_objc_msgSend_IntPtr (this.Handle, selSetUserInformation_Handle, value__handle__);
					}
				} else {
					if (Runtime.IsARM64CallingConvention) {
						global::ApiDefinition.Messaging.void_objc_msgSendSuper_IntPtr (this.SuperHandle, selSetUserInformation_Handle, value__handle__);
					} else {
						global::ApiDefinition.Messaging.void_objc_msgSendSuper_IntPtr (this.SuperHandle, selSetUserInformation_Handle, value__handle__);
					}
				}
			}
		}
    }
}
