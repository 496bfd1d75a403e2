// NetworkSerializer, the byte codecs of RPC parameters.
using System;
using System.Collections.Generic;
using UnityEngine;
using Xunit;

public class NetworkSerializerTests
{
	[Fact]
	public void ValueCodecs_RoundTrip()
	{
		Assert.True(NetworkSerializer.dBool(NetworkSerializer.sBool(true)));
		// sInt must give exactly BitConverter's bytes, so an int travels in the host's byte order
		// with no tag or length prefix; every peer's dInt reads it back the same way.
		Assert.Equal(BitConverter.GetBytes(-123456), NetworkSerializer.sInt(-123456));
		Assert.Equal(-123456, NetworkSerializer.dInt(NetworkSerializer.sInt(-123456)));
		Assert.Equal(3.25f, NetworkSerializer.dFloat(NetworkSerializer.sFloat(3.25f)));
		Assert.Equal("pilote ü", NetworkSerializer.dString(NetworkSerializer.sString("pilote ü")));
		// A null string is written so that it reads back as the empty string, and dString turns a
		// null buffer into the empty string too, so receivers never get null.
		Assert.Equal("", NetworkSerializer.dString(NetworkSerializer.sString(null)));
		Assert.Equal("", NetworkSerializer.dString(null));
		Assert.Equal(new Vector2(1.5f, -2f), NetworkSerializer.dVector2(NetworkSerializer.sVector2(new Vector2(1.5f, -2f))));
		byte[] v3 = NetworkSerializer.sVector3(new Vector3(1f, 2f, -3.5f));
		// Twelve bytes means three four-byte floats back to back with no header.
		Assert.Equal(12, v3.Length);
		Assert.Equal(new Vector3(1f, 2f, -3.5f), NetworkSerializer.dVector3(v3));
		Quaternion q = Quaternion.Euler(10f, 20f, 30f);
		Quaternion back = NetworkSerializer.dQuaternion(NetworkSerializer.sQuaternion(q));
		// Comparing the raw components as a Vector4 means the round trip must be bit-exact, not
		// just the same rotation.
		Assert.Equal(new Vector4(q.x, q.y, q.z, q.w), new Vector4(back.x, back.y, back.z, back.w));
	}

	[Fact]
	public void ProtoContractClass_IsWrittenByItsRuntimeType()
	{
		Thunder.ThunderShot shot = new Thunder.ThunderShot(new Vector3(1f, 2f, 3f), new Vector3(-4f, 5f, 6.5f));
		// Declaring the type as object must give the same bytes as the concrete type, so the
		// object's runtime type picks the contract that is written.
		byte[] asObject = NetworkSerializer.sClass(shot, typeof(object));
		Assert.Equal(NetworkSerializer.sClass(shot, typeof(Thunder.ThunderShot)), asObject);
		Thunder.ThunderShot read = (Thunder.ThunderShot)NetworkSerializer.dClass(asObject, typeof(Thunder.ThunderShot));
		Assert.Equal(shot.startPos, read.startPos);
		Assert.Equal(shot.endPos, read.endPos);
		// A null object serializes to an empty array rather than to null.
		Assert.Empty(NetworkSerializer.sClass(null, typeof(Thunder.ThunderShot)));
	}

	[Fact]
	public void NetSyncerObject_TravelsAsItsId()
	{
		using (new GameWorld())
		{
			// A fresh list keeps syncers left by other tests out of the id lookup.
			NetworkTrafficManager.netSyncers = new List<NetSyncer>();
			NetSyncer syncer = GameWorld.Add<NetSyncer>("Drone");
			syncer.id = 7;
			NetworkTrafficManager.AddNetSyncer(syncer);
			byte[] bytes = NetworkSerializer.sNetSyncerObject(syncer.gameObject);
			Assert.Equal(7, NetworkSerializer.dInt(bytes));
			Assert.Same(syncer.gameObject, NetworkSerializer.dNetSyncerObject(bytes));
			// Id 8 was never registered, so decoding it gives null instead of throwing.
			Assert.Null(NetworkSerializer.dNetSyncerObject(NetworkSerializer.sInt(8)));
		}
	}
}
