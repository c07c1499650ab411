// WARNING
//
// This file has been generated automatically by Xamarin Studio from the outputs of
// applying generator.cs to the source Cocoa header files.
//
// DO NOT MODIFY

using System;

using Foundation;
using ObjCRuntime;
using CoreFoundation;

namespace AdalBinding {
	// @interface ADUserIdentifier : NSObject <NSCopying>
	[BaseType (typeof (NSObject))]
	interface ADUserIdentifier : INSCopying
	{
		// +(NSString *)stringForType:(ADUserIdentifierType)type;
		[Static]
		[Export ("stringForType:")]
		string StringForType (ADUserIdentifierType type);

		// +(BOOL)identifier:(ADUserIdentifier *)identifier matchesInfo:(ADUserInformation *)info;
		[Static]
		[Export ("identifier:matchesInfo:")]
		bool Identifier (ADUserIdentifier identifier, ADUserInformation info);

		// +(ADUserIdentifier *)identifierWithId:(NSString *)userId __attribute__((availability(swift, deprecated, message="Use the explicit constructor with the user ID type thats required")));
		[Static]
		[Export ("identifierWithId:")]
		ADUserIdentifier IdentifierWithId (string userId);

		// +(ADUserIdentifier *)identifierWithId:(NSString *)userId type:(ADUserIdentifierType)type;
		[Static]
		[Export ("identifierWithId:type:")]
		ADUserIdentifier IdentifierWithId (string userId, ADUserIdentifierType type);

		// +(ADUserIdentifier *)identifierWithId:(NSString *)userId typeFromString:(NSString *)type;
		[Static]
		[Export ("identifierWithId:typeFromString:")]
		ADUserIdentifier IdentifierWithId (string userId, string type);

		// -(ADUserIdentifierType)type;
		[Export ("type")]
		ADUserIdentifierType Type { get; }

		// -(NSString *)typeAsString;
		[Export ("typeAsString")]
		string TypeAsString { get; }

		// @property (retain) NSString* userId;
		[Export ("userId", ArgumentSemantic.Retain)]
		string UserId { get; }

		// -(NSString *)userIdMatchString:(ADUserInformation *)info;
		[Export ("userIdMatchString:")]
		string UserIdMatchString (ADUserInformation info);

		// -(BOOL)isDisplayable;
		[Export ("isDisplayable")]
		bool IsDisplayable { get; }

		// -(id)copyWithZone:(NSZone *)zone;
		[Export ("copyWithZone:")]
		NSObject Copy (NSZone zone);
	}
}
