/*
 * Holds one social-network user's platform, id, names and photo URL. It also builds such records
 * from parsed JSON dictionaries, using key names that each wrapper supplies.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Unity.Social
{
	public class SocialFriend
	{
		public delegate void SocialInfo(SocialFriend user);
		public delegate void SocialUsers(SocialFriend[] friends);

		public SocialFriend(SocnetPlatform socialType, string socialId, string name, string lastName, string photoFullUrl)
		{
			SocialType = socialType;
			SocialId = socialId;
			Name = name;
			LastName = lastName;
			PhotoFullUrl = (string.IsNullOrEmpty(photoFullUrl) || photoFullUrl.EndsWith(".gif")) ? null : photoFullUrl;
		}

		public SocnetPlatform SocialType { get; private set; }
		public string SocialId { get; private set; }
		public string Name { get; private set; }
		public string LastName { get; private set; }
		/// <summary>
		/// Settable so a wrapper can rewrite or clear the URL after construction.
		/// </summary>
		public string PhotoFullUrl { get; set; }
		public Texture2D PhotoTexture { get; set; }

		/// <summary>
		/// Returns null with a warning when the dictionary is null or lacks the id key. The id is
		/// converted with ToString, so a numeric 12345 becomes "12345". An empty field name skips
		/// that lookup, a missing key leaves the value null, and any value that is present must be
		/// a string for the casts.
		/// </summary>
		public static SocialFriend GetFromJsonDictionary(SocnetPlatform socialType, Dictionary<string, object> jsonDictionary, string fieldNameId, string fieldNameName, string fieldNameLastName, string fieldNamePhotoUrl)
		{
			if (jsonDictionary != null)
			{
				object id;
				if (jsonDictionary.TryGetValue(fieldNameId, out id))
				{
					object name = null;
					object lastName = null;
					object photoUrl = null;
					if (!string.IsNullOrEmpty(fieldNameName))
					{
						jsonDictionary.TryGetValue(fieldNameName, out name);
					}
					if (!string.IsNullOrEmpty(fieldNameLastName))
					{
						jsonDictionary.TryGetValue(fieldNameLastName, out lastName);
					}
					if (!string.IsNullOrEmpty(fieldNamePhotoUrl))
					{
						jsonDictionary.TryGetValue(fieldNamePhotoUrl, out photoUrl);
					}

					return new SocialFriend(socialType, id.ToString(), (string) name, (string) lastName, (string) photoUrl);
				}
				else
				{
					Debug.LogWarning("jsonDictionary has not key=" + fieldNameId);
				}
			}
			else
			{
				Debug.LogWarning("jsonDictionary is null");
			}

			return null;
		}

		public override string ToString()
		{
			return string.Format("{{SocialFriend Type={0}, id={1}, name=\"{2}\", last name=\"{3}\", photoUrl=\"{4}\"}}", SocialType, SocialId, Name, LastName, PhotoFullUrl);
		}
	}
}
