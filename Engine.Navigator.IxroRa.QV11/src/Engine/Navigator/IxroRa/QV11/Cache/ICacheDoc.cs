/*
 * Exposes a cache file's path and date to COM, and creates or updates that layout file from a
 * document object.
 */
using System;
using System.Runtime.InteropServices;
using Engine.Navigator.IxroRa.QV11.Cache.Definitions;

namespace Engine.Navigator.IxroRa.QV11.Cache
{
	/// <summary>
	/// COM clients bind to this fixed GUID, so it must stay unchanged.
	/// </summary>
	[Guid( "2C8E39BC-0166-4714-B0E8-CA9101E9947A" )]
	[InterfaceType( ComInterfaceType.InterfaceIsDual )]
	[ComVisible( true )]
	public interface ICacheDoc
	{
		string CacheFile{ get;}
		System.DateTime CacheDate{ get;}
		void CreateLayoutFile( string _FileName, [MarshalAs( UnmanagedType.IUnknown )] object IxroRaDocument );
		void UpdateLayoutFile( [MarshalAs( UnmanagedType.IUnknown )] object IxroRaDocument );
	}
}
