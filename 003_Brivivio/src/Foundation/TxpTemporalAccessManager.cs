using System;
using System.Text;
using System.IO;
using System.Security.Cryptography;

namespace Brivivio.Foundation
{
	/// <summary>
	/// Give a mechanism to control temporal access registration for documents in temporal URL. Give a ID string that represent a key to access pages.
	/// </summary>
	public sealed class TxpTemporalAccessManager
	{
		/// <summary>
		/// The last created ID and URL are kept per instance; GetLinkToURL reads the URL.
		/// </summary>
		TxpUser TheUser;
		string FullURLToAccess;
		string _TemporalAccessID;

		/// <summary>
		/// A string identifer that represent the URL for access resource
		/// </summary>
		public string TemporalAccessID
		{
			get	{return _TemporalAccessID;	}
		}

		/// <summary>
		/// Create a TxpTemporalAccessManager to control temporal access
		/// </summary>
		/// <param name="aUser">An user to get a full permission login archive and other config elements via xpApp</param>
		public TxpTemporalAccessManager( TxpUser aUser )
		{
			TheUser = aUser;
		}

		/// <summary>
		/// Create a Temporal access to the URL specified. Register a file with a TemporalAccessID (a string number).
		/// Then register the aURL and some params as form data, rol and the time hours of expiry.
		/// Return the encoded URL whith the ID as main access key.
		/// According to this the pages can or can't use the resource.
		/// You can also generate a indefined time of access and check it with TxpAccessCtrl class.
		/// This overload don't consider time of expiry.
		/// </summary>
		/// <param name="aURL">The URL to invoke</param>
		/// <param name="aIdRol">The rol of the user that get the temporal access</param>
		/// <param name="aParams">string of xpack params as a form.
		/// params specified in this form will be garanteed to be unnaproachable as plain text</param>
		/// <returns>An encrypted URL key to access the resource with good form params</returns>
		public string CreateTemporalAccess(string aURL, string aIdRol, string aParams)
		{
			// -1 hours with the flag off stores "none" as the expiry.
			return CreateTemporalAccess( aURL, aIdRol, aParams, -1, false);
		}

		/// <summary>
		/// Create a Temporal access to the URL specified. Register a file with a TemporalAccessID (a string number).
		/// Then register the aURL and some params as form data, rol and the time hours of expiry.
		/// Return the encoded URL whith the ID as main access key.
		/// According to this the pages can or can't use the resource.
		/// You can also generate a indefined time of access and check it with TxpAccessCtrl class.
		/// This overload don't consider expiry on access.
		/// </summary>
		/// <param name="aURL">The URL to invoke</param>
		/// <param name="aIdRol">The rol of the user that get the temporal access</param>
		/// <param name="aParams">string of xpack params as a form.
		/// params specified in this form will be garanteed to be unnaproachable as plain text</param>
		/// <param name="aHoursToExpiry">Hours to be enabled</param>
		/// <returns>An encrypted URL key to access the resource with good form params</returns>
		public string CreateTemporalAccess(string aURL, string aIdRol, string aParams, double aHoursToExpiry)
		{
			// Any negative hour count turns expiry off.
			return CreateTemporalAccess( aURL, aIdRol, aParams, aHoursToExpiry, (aHoursToExpiry > -1 ));
		}

		/// <summary>
		/// Create a Temporal access to the URL specified. Register a file with a
		/// TemporalAccessID (a string number). Then register the aURL
		/// and some params as form data, rol and the time hours of expiry.
		/// Return the encoded URL whith the ID as main access key.
		/// According to this the pages can or can't use the resource.
		/// You can also generate a indefined time of access and check it with TxpAccessCtrl class.
		/// </summary>
		/// <param name="aURL">The URL to invoke</param>
		/// <param name="aIdRol">The rol of the user that get the temporal access</param>
		/// <param name="aParams">string of xpack params as a form.
		/// params specified in this form will be garanteed to be unnaproachable as plain text</param>
		/// <param name="aHoursToExpiry">Hours to be enabled provided by this</param>
		/// <param name="aExpiryOnAccess">if true start the docn<br/>ument and GEt a new GUID. 
		///                               If false a new GUID is to be get on a TxpAccessCtrl class </param>
		/// <returns></returns>
		public string CreateTemporalAccess(string aURL, string aIdRol, string aParams, double aHoursToExpiry, bool aExpiryOnAccess)
		{
			// A random "ID" number for keep access
			Random rn = new Random(DateTime.Now.Millisecond);
			// The ID comes from the cryptographic generator. rn only produces filler numbers for
			// the URL.
			_TemporalAccessID = NextSecureAccessID().ToString();

			string accessDir;
			string filep;
			// Assure generation of a inexistent reference ID randomized
			accessDir = xpApp.PathAppConfigLocal+ "TemporalAccessReg\\";
			String filename = accessDir + _TemporalAccessID+".config";
			// IDs are redrawn until no registration file uses one. "Reserverd" is then written at
			// once to claim the name before the real content is built.
			while(File.Exists(filename))
			{
				TheUser.LogInfo("Temporal access ID Found! Calc ID Again... ");
				_TemporalAccessID = NextSecureAccessID().ToString();
				filename = accessDir + _TemporalAccessID+".config";
			}
			// Writes run under the full-permission login. Undo in finally stops the thread from
			// keeping that identity if a write throws.
			TheUser.FullPermissionLogin.ImpersonateNow();
				try
				{
					if(!Directory.Exists(accessDir)) Directory.CreateDirectory(accessDir);
					xpString.WriteStringToFile("Reserverd", filename);
				}
				finally
				{
					TheUser.FullPermissionLogin.Undo();
				}
			TheUser.LogInfo("Temporal access ID OK. ");
			
			// The full URL for access all ok
			FullURLToAccess = xpApp.PathAppVirtual + aURL
				+ "?asicmp=" + rn.Next()
				+ "&_params=" + rn.Next() + xpCrypt.EncryptString(aParams) + rn.Next()
				+ "&parmk=" + _TemporalAccessID
				+ "&auth" + rn.Next() + "=" + rn.Next() + "cred" + rn.Next()
				+ "&pwdd" + rn.Next() + "=" + rn.Next() +"AzhH"+ rn.Next()
				+ "Bzzh0xAF"
				;

			// This is the local time when the access expires
			string timeOfExpiry;
			// Expiry is stamped only when hours are non-negative and the flag is on. AddHours
			// takes fractions, e.g. 0.5 adds thirty minutes of local time.
			if(aHoursToExpiry>-1 && aExpiryOnAccess != false)
			{
				DateTime dt = DateTime.Now;
				dt = dt.AddHours(aHoursToExpiry);
				timeOfExpiry= dt.ToString("yyyy/MM/dd/HH/mm");
			}
			else
			{
				timeOfExpiry = "none";
			}

			// Save a file with the accesed data for Asynchronous control
			TheUser.FullPermissionLogin.ImpersonateNow();
				try
				{
					if(!Directory.Exists(accessDir)) Directory.CreateDirectory(accessDir);
					// Overwrites the placeholder with "\n"-separated key=value lines. Params are
					// stored as given; only the URL carries them encrypted.
					xpString.WriteStringToFile(
						"URL=" + aURL
						+ "\nExpiry=" + timeOfExpiry
						+ "\nRol=" + aIdRol
						+ "\nParams=" + aParams
						, filename
					);
				}
				finally
				{
					TheUser.FullPermissionLogin.Undo();
				}
			TheUser.LogInfo("Temporal access path created for: " + FullURLToAccess);

			return FullURLToAccess;
		}

		/// <summary>
		/// Get an unpredictable access ID number between 1000 and 999999998
		/// </summary>
		private static int NextSecureAccessID()
		{
			// randomValue % 999998999 is 0 to 999998998, so adding 1000 gives 1000 to 999999998,
			// which always fits in an int.
			byte[] randomBytes = new byte[4];
			RNGCryptoServiceProvider rng = new RNGCryptoServiceProvider();
			rng.GetBytes(randomBytes);
			uint randomValue = BitConverter.ToUInt32(randomBytes, 0);
			return (int)(1000u + randomValue % (999999999u - 1000u));
		}

		/// <summary>
		/// Get an html link to the last temporal access URL
		/// </summary>
		/// <returns>An anchor tag pointing to the URL</returns>
		public string GetLinkToURL()
		{
			// Before any access is created the URL is null, and the link comes out empty.
			return "<a href='" + FullURLToAccess + "'>" + FullURLToAccess + "</a>";
		}


		/// <summary>
		/// Clear a Temporal access
		/// </summary>
		public static void InvalidateAccess(TxpUser aUser, string aTempAccessID)
		{
			// Delete the file with the accesed data
			string accessDir = xpApp.PathAppConfigLocal+ "TemporalAccessReg\\";
			// A missing registration file is not an error; there is simply nothing to delete.
			String filename = accessDir + aTempAccessID +".config";
			
			aUser.FullPermissionLogin.ImpersonateNow();
				aUser.LogInfo("Invalidating temporal access for: "+aTempAccessID);
				try
				{
					if(File.Exists(filename)) File.Delete(filename);
					aUser.LogInfo("Temporal access invalidated OK.");
				}
				finally
				{
					aUser.FullPermissionLogin.Undo();
				}
		}//InvalidateAccess


		/// <summary>
		/// Clear the last temporal access for user instance
		/// </summary>
		public static void InvalidAccess(TxpUser aUser)
		{
			// The lock serializes only the invalidations made through this method.
			lock(syncRoot)
			{
				InvalidateAccess(aUser, aUser.TempAccessID);
			}
		}

		private static object syncRoot = new Object();
	}
}
