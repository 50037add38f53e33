using System;

namespace Brivivio.Foundation
{
	/// <summary>
	/// Class to Encapsulate System.Type for added flexibility
	/// </summary>
	public sealed class TTypeWrapper
	{ 
	  /// <summary>
	  /// The id of the object
	  /// </summary>
	  public string Id;
	  /// <summary>
	  /// The name of the type
	  /// </summary>
	  public string Name;
	  /// <summary>
	  /// Native .net type
	  /// </summary>
	  public Type  TheType;

	  /// <summary>
	  /// Encapsulates System.type
	  /// </summary>
	  /// <param name="aType">The system type</param>
	  public TTypeWrapper( Type aType )
	  { 
		// With only a type given, Id and Name start as empty strings rather than null, so they can
		// be compared or concatenated without a null check.
		TheType = aType;
		Name    = "";
		Id      = "";
	  }

    /// <summary>
	/// Encapsulates System.type
	/// </summary>
	/// <param name="aId">The aID of the type</param>
	/// <param name="aName">The name</param>
	/// <param name="aType">The system type</param>
	public TTypeWrapper( string aId, string aName, Type aType )
	{ 
		TheType  = aType; 
		Name     = aName;
		Id       = aId;
	}
  }
}
