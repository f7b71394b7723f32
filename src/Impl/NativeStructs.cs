/*
 * Mirrors native tracking structures in sequential layout so events and configuration can be
 * handed to unmanaged code; pointer fields need unsafe code and pinned or unmanaged memory.
 */
using System;
using System.Runtime.InteropServices;

namespace IBM.Taltavel.TTAPI.Impl
{
	internal struct Constants
	{
		internal const int CYTAPI_VERSION = 0;
	}

	/// <summary>
	/// Sequential layout keeps fields in declared order for interop, so reordering any field
	/// changes the native layout.
	/// </summary>
	[StructLayout(LayoutKind.Sequential)]
	internal struct cyta_time_t
	{
		/// <summary>
		/// Time is split into whole seconds plus a microsecond part.
		/// </summary>
		internal uint sec;
		internal uint usec;
	}

	[StructLayout(LayoutKind.Sequential)]
	internal unsafe struct cyta_values_list_t
	{
		/// <summary>
		/// Points to the following name/value node, forming a singly linked list.
		/// </summary>
		internal cyta_values_list_t* next;
		internal byte* name;
		internal byte* value;
		internal ushort size;
		internal ushort flags;
	}

	[StructLayout(LayoutKind.Sequential)]
	internal unsafe struct cyta_instance_id_t
	{
		internal byte* transaction_id;
		internal ushort size;
		internal ushort flags;
		internal cyta_values_list_t* transaction_data;
	}

	[StructLayout(LayoutKind.Sequential)]
	internal unsafe struct cyta_association_id_t
	{
		internal uint caller_type;
		internal byte* link_id;
		/// <summary>
		/// A single byte, so the link identifier length cannot exceed 255.
		/// </summary>
		internal byte link_id_size;
		internal ushort flags;
		internal cyta_values_list_t* stitch_ids;
	}

	[StructLayout(LayoutKind.Sequential)]
	internal unsafe struct cyta_event_t
	{
		internal uint type;
		internal cyta_time_t timestamp;
		internal cyta_instance_id_t instance_id;
		internal cyta_association_id_t horizontal_id;
		internal cyta_association_id_t vertical_id;
		internal cyta_values_list_t* horizontal_context;
		internal cyta_values_list_t* vertical_context;
		internal int blocked;
		internal void* reserved1;
	}

	[StructLayout(LayoutKind.Sequential)]
	internal unsafe struct cyta_config_t
	{
		/// <summary>
		/// String and handle addresses are carried as IntPtr.
		/// </summary>
		internal IntPtr server;
		internal uint connect_timeout;
		internal uint connect_retries;
		internal uint connect_retry_interval;
		internal IntPtr handle;
		internal IntPtr token_filename;
		internal ushort queue_size;
	}
}
