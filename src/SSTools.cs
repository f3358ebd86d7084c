/*
 * Static helpers: named colors and callback delegates, hex and Base64 encoding, projectile and
 * angle math, walks over transform and collider trees, readers that coerce loosely typed
 * dictionary values, time formatting, and password-based AES for strings. Outside constant tables
 * and the fixed epoch used by Seconds, no state is kept between calls. Encrypt and Decrypt form a
 * pair: both derive key and IV from the password and salt, so text only comes back when both
 * match.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using System.Text;
using System.Xml.Serialization;

using System.IO;
using System.Security.Cryptography;
using Stopwatch = System.Diagnostics.Stopwatch;
using System.Security;
using System.Runtime.ExceptionServices;

public class SSTools 
{
	public static readonly Color orange = new Color(1.0f, 0.55f, 0.0f);
	public static readonly Color darkgreen = new Color(0.0f, 0.67f, 0.0f);
	public static readonly Color reflectiongrey = new Color(0.58f, 0.58f, 0.6f);
	public static readonly Color bluecrayola = new Color(0.123f, 0.46f, 1.0f);

	public delegate void Callback();
	public delegate void CallbackArg(object arg);
	public delegate bool IsCallbackArg(object arg);

	public static void CopyMaterial(Material destination, Material source)
	{
		destination.shader = source.shader;
		destination.CopyPropertiesFromMaterial(source);
	}

	static char[] gHexMap = { '0', '1', '2', '3', '4', '5', '6', '7', '8', '9',
		'A', 'B', 'C', 'D', 'E', 'F' };

	/// <summary>
	/// Writes each byte as two uppercase hex digits, high nibble first, so a 0x3C byte becomes "3C"
	/// and the string is twice the buffer length.
	/// </summary>
	public static string GetHexString(byte[] buf)
	{
		StringBuilder builder = new StringBuilder(buf.Length*2);
		for (int i = 0; i < buf.Length; i++)
		{
			builder.Append(gHexMap[(buf[i]>>4) & 0xf]);
			builder.Append(gHexMap[buf[i] & 0xf]);
		}
		return builder.ToString();
	}

	public static Vector3 GetProjectileSpeed(Vector3 target, Vector3 origin, float angle)
	{
		// projectile speed (S) = √ [g·x²  /  2·cos²(θ)·(x·tan(θ) – y)]
		// g = gravity of the environment
		// x = horizontal distance to target
		// y = vertical distance to target
		// θ = projectile launch angle

		Vector3 targetDir = target - origin;
		float y = targetDir.y;
		targetDir.y = 0;
		float xz = targetDir.magnitude;
		float ang = angle * Mathf.Deg2Rad;
		float tan = Mathf.Tan(ang);

		targetDir.y = xz * tan;
		// When the launch line passes at or under the target height, the denominator below would
		// be zero or negative; the fallback vector then has length 2 along the launch line.
		if (targetDir.y <= y) 
		{
			// see projectile physics ...
			// double launch velocity formula can yield complex numbers
			// if the target is moving away at a steep enough velocity.
			// We need to check for this case.
			return 2 * targetDir.normalized;
		}

		// Since 1 + tan² = 1/cos², this matches the formula above; for x 10, y 0, 45 degrees and g
		// 9.81 it gives 1962, then 98.1, a speed of about 9.9.
		float gs = Physics.gravity.magnitude * Mathf.Pow(xz, 2) * (Mathf.Pow(tan, 2) + 1);
		float spd = gs / (2 * (xz * tan - y));
		float speed = Mathf.Sqrt(spd);
		return speed * targetDir.normalized; // absolute speed of projectile
	}

	public static float ElevationAngle(Vector3 target, Vector3 origin)
	{
		Vector3 v0 = target - origin;
		Vector3 v1 = new Vector3(v0.x, 0, v0.z); 
		// Vector3.Angle gives the unsigned angle between the offset and its horizontal projection;
		// the sign comes from v0.y below, so one unit across and one down gives -45.
		float angle = Vector3.Angle(v0, v1);
		if (angle > 90)
			angle -= 90;
		else if (angle < -90)
			angle -= 90;

		if (v0.y < 0)
			angle = -angle;
		return angle;
	}
	
	public static void IgnoreCollision(GameObject go, Collider col, bool ignore = true, bool recursive = true)
	{
		// Only the first Collider on each object is considered, and disabled ones are skipped;
		// children are still visited when the parent has none.
		Collider collider = go.GetComponent<Collider>();
		if (collider != null && collider.enabled)
		{
			Physics.IgnoreCollision(collider, col, ignore);
		}

		if (recursive)
		{
			Transform tf = go.transform;
			for (int i = 0; i < tf.childCount; i++)
			{
				IgnoreCollision(tf.GetChild(i).gameObject, col, ignore, recursive);
			}
		}
	}

	/// <summary>
	/// Depth-first: each child is tested, then its subtree, before the next sibling, so a deep
	/// match under an earlier child wins over a later direct child; null when nothing matches.
	/// </summary>
	public static Transform FindChildTransform(string name, Transform parent, bool recursion = true)
	{
		for (int i = 0; i < parent.childCount; i++)
		{
			Transform child = parent.GetChild(i);
			if (child.name == name)
			{
				return child;
			}

			if (recursion && child.childCount > 0)
			{
				Transform tf = FindChildTransform(name, child);
				if (tf != null)
					return tf;
			}
		}
		return null;
	}

	public static Vector3 GetQuadradicBezierArc(Vector3 p0, Vector3 p1, Vector3 c, float t)
	{
		return Mathf.Pow(1f - t, 2) * p0 + 2f * t * (1f - t) * c + Mathf.Pow(t, 2) * p1;
	}

	public static Transform GetRootTransform(Transform tf)
	{
		while (tf.parent != null)
		{
			tf = tf.parent;
		} 
		return tf;
	}

	/// <summary>
	/// Missing key or null dictionary yield 0; longs are cast unchecked, so values beyond int range
	/// wrap, floats and doubles round via Mathf.RoundToInt, strings are parsed, other types give 0.
	/// </summary>
	public static int GetDictInt(string key, IDictionary dict)
	{
		if (dict == null)
			return 0;

		if (dict.Contains(key))
		{
			object val = dict[key];
			if (val is long)
				return ((int)((long)val));
			if (val is int)
				return (int)val;
			if (val is float)
				return Mathf.RoundToInt((float)val);
			if (val is double)
				return Mathf.RoundToInt((float)(double)val);
			int n;
			if (Int32.TryParse(val as string, out n))
				return n;
			return 0;
		}
		return 0;
	}

	public static long GetDictLong(string key, IDictionary dict)
	{
		if (dict == null)
			return 0L;

		if (dict.Contains(key))
		{
			object val = dict[key];
			if (val is long)
				return (long)val;
			if (val is int)
				return (int)val;
			long n;
			if (Int64.TryParse(val as string, out n))
				return n;
			return 0L;
		}
		return 0L;
	}

	public static float GetDictFloat(string key, IDictionary dict)
	{
		if (dict == null)
			return 0.0f;

		if (dict.Contains(key))
		{
			object val = dict[key];
			return GetFloat(val);
		}
		return 0.0f;
	}

	/// <summary>
	/// A present key with a non-string value yields null, while a missing key yields an empty
	/// string.
	/// </summary>
	public static string GetDictString(string key, IDictionary dict)
	{
		if (dict == null)
			return string.Empty;

		if (dict.Contains(key))
		{
			return dict[key] as string;
		}
		return string.Empty;
	}

	public static float GetFloat(object val)
	{
		if (val is double)
			return (float)(double)val;
		if (val is float)
			return (float)val;
		if (val is long)
			return (long)val;
		if (val is int)
			return (int)val;
		if (val as string != null)
		{
			float n;
			if (float.TryParse(val as string, out n))
				return n;
		}
		return 0f;
	}

	/// <summary>
	/// Nonzero int or long counts as true, strings parse as true or false ignoring case, and every
	/// other type, floats included, gives false.
	/// </summary>
	public static bool GetDictBool(string key, IDictionary dict)
	{
		if (dict == null)
			return false;
		
		if (dict.Contains(key))
		{
			object val = dict[key];
			if (val is bool)
				return (bool)val;
			if (val is int)
				return ((int)val == 0 ? false : true);
			if (val is long)
				return ((long)val == 0 ? false : true);
			if (val is string)
			{
				bool b;
				if (bool.TryParse (val as string, out b))
					return b;
			}
			return false;
		}
		return false;
	}

	/// <summary>
	/// Joins only the nonzero parts: 3725 gives "1 hour 2 minutes 5 seconds", 3600 gives "1 hour",
	/// and zero or negative input gives an empty string.
	/// </summary>
	public static string FormatTime(int secs)
	{
		int hours = secs / 3600;
		int minutes	 = (secs % 3600) / 60;
		int seconds = secs % 60;
		
		string s = string.Empty;

		if (hours > 0)
		{
			s += hours.ToString ();
			if (hours == 1)
				s += " hour";
			else
				s += " hours";
		}

		if (minutes > 0)
		{
			if (s.Length > 0)
				s += " ";
			s += minutes.ToString ();
			if (minutes == 1)
				s += " minute";
			else
				s += " minutes";
		}

		if (seconds > 0)
		{
			if (s.Length > 0)
				s += " ";
			s += seconds.ToString ();
			if (seconds == 1)
				s += " second";
			else
				s += " seconds";
		}

		return s;
	}
	
	/// <summary>
	/// Only minutes within the current hour are shown, so 3660 gives "1 minute" and 3600 gives
	/// "&lt; 1 minute".
	/// </summary>
	public static string FormatMinutes(int secs)
	{
		int minutes	 = (secs % 3600) / 60;
		
		string s = string.Empty;

		if (minutes > 0)
		{
			s += minutes.ToString ();
			if (minutes == 1)
				s += " minute";
			else
				s += " minutes";
		}
		else
			s = "< 1 minute";

		return s;
	}


	public static string Encrypt(string input, string password, byte[] salt)
	{
		try 
		{
			// Failures are logged and become a null result rather than an exception.
			return Convert.ToBase64String(Encrypt(System.Text.Encoding.UTF8.GetBytes(input), password, salt));
		}
		catch (System.Exception e)
		{
			Debug.Log(e.Message);
			return null;
		}
	}

	private static byte[] Encrypt(byte[] input, string password, byte[] salt) 
	{
		// Deriving key from "password"
		var pdb = new Rfc2898DeriveBytes(password, salt);

		// Create a memory stream
		var ms = new MemoryStream();

		// Create AES algorithm
		var aes = new AesManaged();
		// Key and IV are read in this order from one derivation stream, so Decrypt must read them
		// in the same order to get matching values.
		aes.Key = pdb.GetBytes(aes.KeySize / 8);
		aes.IV = pdb.GetBytes(aes.BlockSize / 8);

		// Create Crypto Stream that writes data down to Memory Stream
		var cs = new CryptoStream(ms, aes.CreateEncryptor(), CryptoStreamMode.Write);
		
		// Write data and close crypto stream
		cs.Write(input, 0, input.Length);
		// Closing flushes the final padded block into the memory stream; reading ms before this
		// would lose it.
		cs.Close();
		
		// Get encrypted array of bytes
		return ms.ToArray();
	}
	
	public static string Decrypt(string input, string password, byte[] salt)
	{
		try
		{
			// Bad Base64, a wrong password or salt, or padding errors are logged and return null.
			byte[] data = Decrypt(Convert.FromBase64String(input), password, salt);
			return System.Text.Encoding.UTF8.GetString(data, 0, data.Length);
		}
		catch (System.Exception e)
		{
			Debug.Log(e.Message);
			return null;
		}
	}

	private static byte[] Decrypt(byte[] input, string password, byte[] salt) 
	{
		// Deriving key from "password"
		using var pdb = new Rfc2898DeriveBytes (password, salt);

		// Create a memory stream
		var ms = new MemoryStream();

		// Create AES algorithm
		using var aes = new AesManaged();
		aes.Key = pdb.GetBytes(aes.KeySize / 8);
		aes.IV = pdb.GetBytes(aes.BlockSize / 8);

		// Create Crypto Stream that writes data down to Memory Stream
		using ICryptoTransform transform = aes.CreateDecryptor();
		using var cs = new CryptoStream(ms, transform, CryptoStreamMode.Write);

		// Write data and close crypto stream
		cs.Write(input, 0, input.Length);
		cs.Close();
		
		// Get decrypted array of bytes
		return ms.ToArray();
	}

	public static byte[] GetMD5(string data)
	{
		var provider = new MD5CryptoServiceProvider();
		return provider.ComputeHash(System.Text.Encoding.UTF8.GetBytes(data));
	}
	
	public static string GetBase64(byte[] data) 
	{
		return Convert.ToBase64String(data);
	}
	
	/// <summary>
	/// Replaces '/' with '~', so callers must map '~' back before handing the text to GetBytes.
	/// </summary>
	public static string GetBase64dux(byte[] data) 
	{
		string s = Convert.ToBase64String(data);
		return s.Replace('/','~');
	}

	public static byte[] GetBytes(string base64string) 
	{
		return Convert.FromBase64String(base64string);
	}

	public static void PlayOneShot(AudioSource audio, AudioClip clip)
	{
		audio.volume = LocalPlayer.Instance().SoundFxVolume;
		audio.PlayOneShot(clip);
	}

	public static void LookAtTarget(Transform transf, Transform target) 
	{
		// Moving the target point to this transform's height makes LookAt turn only around the
		// vertical axis.
		Vector3 v = target.position;
		v.y = transf.position.y;
		transf.LookAt(v);
	}

	public static object GetDeviceDescription()
	{
		return SystemInfo.deviceModel + ", " + SystemInfo.graphicsDeviceName;
	}

	public static bool IsParentTransform(Transform tf, Transform parent)
	{
		while (tf != null)
		{
			if (tf == parent)
				return true;
			tf = tf.parent;
		}
		return false;
	}

	public static uint RotateLeft(uint value, int count) 
	{
		// Shift counts are masked to five bits, so count 0 returns value unchanged;
		// RotateLeft(0x80000001, 1) gives 0x00000003.
		return (value << count) | (value >> (32 - count));
	}
	
	public static uint RotateRight(uint value, int count) 
	{
		return (value >> count) | (value << (32 - count));
	}

	public static int GetArrayLength(object[] ar)
	{
		int i = 0;
		for (; i < ar.Length; i++)
		{
			if (ar[i] == null)
				return i;
		}
		return i;
	}

	public static float cDistanceSq(float x0, float y0, float x1, float y1)
	{
		float dx = Mathf.Abs(x0 - x1);
		float dy = Mathf.Abs(y0 - y1);
		return dx * dx + dy * dy;
	}

	public static float ToFloat(object x)
	{
		return (float)Convert.ToDouble(x);
	}

	public static Bounds CalculateBounds(GameObject go)
	{
		// Starting from a zero-size box at the object's position keeps that point inside the
		// result even when the box colliders lie elsewhere.
		Bounds b = new Bounds(go.transform.position, Vector3.zero);
		BoxCollider[] colliders = go.GetComponentsInChildren<BoxCollider> ();
		foreach (BoxCollider c in colliders)
		{
			b.Encapsulate(c.bounds);
		}
		return b;
	}

	static System.DateTime _secsstart = new System.DateTime(2017,11,1);

	public static int Seconds()
	{
		// Whole seconds since the fixed epoch, rounded by Convert.ToInt32 and clamped to 0 when
		// the clock reads earlier.
		int n = Convert.ToInt32((DateTime.UtcNow - _secsstart).TotalSeconds);
		if (n < 0)
			n = 0;
		return n;
	}

	/// <summary>
	/// Wraps a into range by whole turns, and if it still falls outside, snaps to the nearer bound;
	/// with min -30 and max 30, 350 becomes -10, 100 returns 30 and 200 returns -30.
	/// </summary>
	public static float ClampAngle(float a, float min, float max)
	{
		while (max < min)
		{
			max += 360;
		}
		
		while (a > max)
		{
			a -= 360;
		}
		
		while (a < min)
		{
			a += 360;
		}
		
		if (a > max)
		{
			if (a - (max + min) * 0.5f < 180)
				return max;
			return min;
		}
		else
			return a;
	}
}
