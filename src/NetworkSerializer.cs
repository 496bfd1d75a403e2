using UnityEngine;
using System;
using System.IO;
using System.Text;
using ProtoBuf;

/// <summary>
/// Byte codecs for RPC parameters. Numbers use BitConverter's layout (machine order), so
/// sInt(5) equals BitConverter.GetBytes(5) and can be read back with BitConverter.ToInt32.
/// Classes go through protobuf-net and are written by their runtime type.
/// </summary>
public static class NetworkSerializer
{
	public static byte[] sBool(bool value)
	{
		return BitConverter.GetBytes(value);
	}

	public static bool dBool(byte[] bytes)
	{
		return BitConverter.ToBoolean(bytes, 0);
	}

	public static byte[] sInt(int value)
	{
		return BitConverter.GetBytes(value);
	}

	public static int dInt(byte[] bytes)
	{
		return BitConverter.ToInt32(bytes, 0);
	}

	public static byte[] sFloat(float value)
	{
		return BitConverter.GetBytes(value);
	}

	public static float dFloat(byte[] bytes)
	{
		return BitConverter.ToSingle(bytes, 0);
	}

	public static byte[] sString(string value)
	{
		return Encoding.UTF8.GetBytes(value ?? string.Empty);
	}

	public static string dString(byte[] bytes)
	{
		if (bytes == null)
		{
			return string.Empty;
		}
		return Encoding.UTF8.GetString(bytes);
	}

	/// <summary>
	/// Floats packed one after another, 4 bytes each.
	/// </summary>
	static byte[] PackFloats(params float[] values)
	{
		byte[] bytes = new byte[values.Length * 4];
		for (int i = 0; i < values.Length; i++)
		{
			Buffer.BlockCopy(BitConverter.GetBytes(values[i]), 0, bytes, i * 4, 4);
		}
		return bytes;
	}

	public static byte[] sVector2(Vector2 value)
	{
		return PackFloats(value.x, value.y);
	}

	public static Vector2 dVector2(byte[] bytes)
	{
		return new Vector2(BitConverter.ToSingle(bytes, 0), BitConverter.ToSingle(bytes, 4));
	}

	public static byte[] sVector3(Vector3 value)
	{
		return PackFloats(value.x, value.y, value.z);
	}

	public static Vector3 dVector3(byte[] bytes)
	{
		return new Vector3(BitConverter.ToSingle(bytes, 0), BitConverter.ToSingle(bytes, 4), BitConverter.ToSingle(bytes, 8));
	}

	public static byte[] sQuaternion(Quaternion value)
	{
		return PackFloats(value.x, value.y, value.z, value.w);
	}

	public static Quaternion dQuaternion(byte[] bytes)
	{
		return new Quaternion(BitConverter.ToSingle(bytes, 0), BitConverter.ToSingle(bytes, 4), BitConverter.ToSingle(bytes, 8), BitConverter.ToSingle(bytes, 12));
	}

	/// <summary>
	/// A networked object travels as the id of its NetSyncer, so both sides must have it
	/// registered with NetworkTrafficManager.
	/// </summary>
	public static byte[] sNetSyncerObject(GameObject target)
	{
		return sInt(target.GetComponent<NetSyncer>().id);
	}

	public static GameObject dNetSyncerObject(byte[] bytes)
	{
		Transform target = NetworkTrafficManager.FindNetTransform(dInt(bytes));
		if (target == null)
		{
			return null;
		}
		return target.gameObject;
	}

	/// <summary>
	/// The object is written as what it is; the type given is used only when it is null.
	/// </summary>
	public static byte[] sClass(object value, Type type)
	{
		using (MemoryStream stream = new MemoryStream())
		{
			if (value != null)
			{
				Serializer.NonGeneric.Serialize(stream, value);
			}
			return stream.ToArray();
		}
	}

	public static object dClass(byte[] bytes, Type type)
	{
		using (MemoryStream stream = new MemoryStream(bytes ?? new byte[0]))
		{
			return Serializer.NonGeneric.Deserialize(type, stream);
		}
	}
}
