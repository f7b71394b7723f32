/*
 * Wraps the ttapi.dll entry points: it converts an IEvent into a native cyta_event_t built from
 * unmanaged memory, calls the library and frees that memory afterwards, and turns nonzero return
 * codes into TTAPIException. Every dictionary becomes a contiguous linked list of name/value
 * nodes, and every byte identifier becomes an unmanaged copy with a size field. Building starts
 * from zeroed structs so that, on a failure part way, the free routines release just what was
 * allocated. Config supplies the native config pointer that Init, Track, Token and Close pass
 * through.
 */
namespace IBM.Taltavel.TTAPI.Impl
{
	using System;
    using System.Collections;
	using System.Runtime.InteropServices;
    using System.Text;

	internal struct Native
	{
        [DllImport("ttapi.dll")]
        extern static IntPtr CYTA_strerror(int tt_errno); 

        [DllImport("ttapi.dll")]
        internal extern static int CYTA_check_version_(uint tt_version);

        /// <summary>
        /// Runs once before the first use of this type; a version mismatch throws from here, which
        /// callers see wrapped in a TypeInitializationException.
        /// </summary>
        static Native()
        {
            CheckError(CYTA_check_version_(Constants.CYTAPI_VERSION));
        }

        [DllImport("ttapi.dll")]
        static extern unsafe int CYTA_init(cyta_config_t* config);

        [DllImport("ttapi.dll")]
        static extern unsafe int CYTA_shutdown(cyta_config_t* config);

        [DllImport("ttapi.dll")]
        static extern unsafe int CYTA_track(
            cyta_config_t*      config,
            ref cyta_event_t    eventp);

        [DllImport("ttapi.dll")]
        static extern unsafe int CYTA_token(
            cyta_config_t*      config,
            ref int             token);

        [DllImport("ttapi.dll")]
        static extern int CYTA_check_address(
            string              transport_module,
            string              transport_address);

        /// <summary>
        /// Zero means success; any other code becomes an exception carrying the code and the
        /// library's text for it.
        /// </summary>
        internal static void CheckError(int tt_errno)
        {
            if (tt_errno != 0)
            {
                string msg_text = Marshal.PtrToStringAnsi(CYTA_strerror(tt_errno));
                throw new TTAPIException(tt_errno, msg_text);
            }
        }

        /// <summary>
        /// Splits at the first colon only: "abc:def:1" gives module "abc" and address "def:1". A
        /// null address skips the check.
        /// </summary>
        internal static void VerifyAddress(string address)
        {
            if (address != null)
            {
                int index = address.IndexOf(':');

                if (index == -1)
                    throw new System.ArgumentException("address missing :");

                string module = address.Substring(0, index);
                address = address.Substring(index + 1);

                CheckError(CYTA_check_address(module, address));
            }
        }

        /// <summary>
        /// The nodes sit in one block from CreateValuesList, so each node's strings are freed one
        /// by one and the block once at the end.
        /// </summary>
        private static unsafe void FreeList(cyta_values_list_t* list)
        {
            // Free inner values
            //
            if (list != null)
            {
                cyta_values_list_t* current = list;
                // The walk stops at the first null next, which is the last node that was
                // initialised, even when building stopped part way.
                while (current != null)
                {
                    cyta_values_list_t* next = current->next;

                    // Name is allocated before value, so a node with no name has no value to free
                    // either.
                    if (current->name != null)
                    {
                        Marshal.FreeHGlobal((IntPtr)current->name);
                        if (current->value != null)
                            Marshal.FreeHGlobal((IntPtr)current->value);
                    }

                    current = next;
                }

                Marshal.FreeHGlobal((IntPtr)list);
            }
        }

        /// <summary>
        /// Allocates Count nodes in one buffer, e.g. 3 entries take 3 * sizeof(cyta_values_list_t)
        /// bytes, and chains them in enumeration order. An empty dictionary leaves list null with
        /// no allocation. On any failure the partial list is freed and the exception rethrown, so
        /// the caller never owns a half-built list.
        /// </summary>
        private static unsafe void CreateValuesList(
            IDictionary dict, 
            UTF8Encoding utf8,
            out cyta_values_list_t* list)
        {
            list = null;

            if (dict.Count == 0)
                return;

            int length = dict.Count * sizeof(cyta_values_list_t);
            IntPtr buffer = Marshal.AllocHGlobal(length);

            try
            {
                cyta_values_list_t* previous = null;
                cyta_values_list_t* current = (cyta_values_list_t*)buffer;
                foreach (DictionaryEntry entry in dict)
                {
                    // Link struct onto end of list.
                    //
                    if (previous != null)
                        previous->next = current;
                    // Linking happens before the node is initialised, and its next is set to null
                    // at once, so the chain ends at the newest node if a later step throws.
                    previous = current;

                    // While we have memory allocated, initialise the new struct with
                    // some safe values.
                    //
                    current->next = null;
                    current->name = null;
                    current->value = null;
                    current->flags = 0;

                    // name
                    //
                    byte[] key = entry.Key as byte[];
                    // Keys are byte arrays or strings, the two types Validator accepts; a string
                    // key is encoded as UTF-8.
                    if (key == null)
                        key = utf8.GetBytes((String)entry.Key);

                    // Names get a trailing NUL byte, so a 4-byte key takes 5 bytes.
                    current->name = (byte*)Marshal.AllocHGlobal(key.Length + 1);
                    Marshal.Copy(key, 0, (IntPtr)current->name, key.Length);
                    current->name[key.Length] = 0;
                    
                    // value
                    //
                    object valueObject = entry.Value;
                    if (valueObject != null)
                    {
                        byte[] valueBytes = valueObject as byte[];

                        if (valueBytes == null)
                        {
                            string valueString = (String)entry.Value;

                            // Java binding treats zero length string as byte[] instead of String,
                            // but C++ binding would treat the value as an empty constant.
                            //
                            if (valueString.Length > 0)
                                valueBytes = utf8.GetBytes(valueString);
                        }

                        // Values carry their length in size and get no NUL terminator; an empty
                        // string or empty array ends as a null value with size 0, the same as a
                        // null value.
                        if (valueBytes != null && valueBytes.Length > 0)
                        {
                            current->size = (ushort)valueBytes.Length;
                            current->value = (byte*)Marshal.AllocHGlobal(valueBytes.Length);
                            Marshal.Copy(valueBytes, 0, (IntPtr)current->value, valueBytes.Length);
                        }
                        else
                        {
                            current->value = null;
                            current->size = 0;
                        }
                    }
                    else
                    {
                        // treat null values as empty constants.
                        // 
                        current->value = null;
                        current->size = 0;
                    }

                    // Moves to the next node in the buffer; it is linked and initialised only at
                    // the top of the next pass.
                    current++;
                }

                // Ends the chain at the last node; this is reached only with at least one entry,
                // since an empty dictionary returned earlier.
                previous->next = null;
                list = (cyta_values_list_t*)buffer;
            }
            catch
            {
                FreeList((cyta_values_list_t*)buffer);
                throw;
            }
        }

        /// <summary>
        /// Builds the values list first; if that throws, the list has already freed itself and
        /// transaction_data stays null. A failure while copying the ID frees the list before
        /// rethrowing.
        /// </summary>
        private static unsafe void CreateInstanceID(
            IInstanceID instanceObject,
            UTF8Encoding utf8,
            out cyta_instance_id_t instanceStructure)
        {
            // Initialise some safe struct values (in case construction fails)
            //
            instanceStructure = new cyta_instance_id_t();
            instanceStructure.transaction_id = null;
            instanceStructure.size = 0;
            instanceStructure.flags = 0;
            instanceStructure.transaction_data = null;

            // Populate struct.
            //
            byte[] transactionID = instanceObject.TransactionIDBytes;
            CreateValuesList(instanceObject.TransactionData, utf8, out instanceStructure.transaction_data);
            try
            {
                // A null or empty ID gives a null pointer and size 0; the size fits in a ushort
                // because TransactionIDBytes caps it at 65535.
                if (transactionID != null && transactionID.Length > 0)
                {
                    instanceStructure.transaction_id = (byte*)Marshal.AllocHGlobal(transactionID.Length);
                    try
                    {
                        instanceStructure.size = (ushort)transactionID.Length;
                        Marshal.Copy(transactionID, 0, (IntPtr)instanceStructure.transaction_id, transactionID.Length);
                    }
                    catch
                    {
                        Marshal.FreeHGlobal((IntPtr)instanceStructure.transaction_id);
                        throw;
                    }
                }
            }
            catch
            {
                FreeList(instanceStructure.transaction_data);
                throw;
            }
        }

        private static unsafe void CreateAssociationID(
            IAssociationID associationObject,
            UTF8Encoding utf8,
            out cyta_association_id_t associationStructure)
        {
            // Initialise some safe struct values (in case construction fails)
            //
            associationStructure = new cyta_association_id_t();
            // The caller type is passed as its number, e.g. CICS as 8.
            associationStructure.caller_type = (uint)associationObject.Caller;
            associationStructure.link_id = null;
            associationStructure.link_id_size = 0;
            associationStructure.flags = 0;
            associationStructure.stitch_ids = null;

            // Populate struct.
            //
            byte[] linkBytes = associationObject.LinkBytes;
            CreateValuesList(associationObject.Stitches, utf8, out associationStructure.stitch_ids);
            try
            {
                if (linkBytes != null && linkBytes.Length > 0)
                {
                    associationStructure.link_id = (byte*)Marshal.AllocHGlobal(linkBytes.Length);
                    try
                    {
                        // The link length fits in a byte because LinkBytes rejects more than 255
                        // bytes.
                        associationStructure.link_id_size = (byte)linkBytes.Length;
                        Marshal.Copy(linkBytes, 0, (IntPtr)associationStructure.link_id, linkBytes.Length);
                    }
                    catch
                    {
                        Marshal.FreeHGlobal((IntPtr)associationStructure.link_id);
                        throw;
                    }
                }
            }
            catch
            {
                FreeList(associationStructure.stitch_ids);
                throw;
            }
        }

        private static unsafe void FreeInstanceID(ref cyta_instance_id_t instance)
        {
            if (instance.transaction_id != null)
                Marshal.FreeHGlobal((IntPtr)instance.transaction_id);
            
            FreeList(instance.transaction_data);
        }

        private static unsafe void FreeAssociationID(ref cyta_association_id_t association)
        {
            if (association.link_id != null)
                Marshal.FreeHGlobal((IntPtr)association.link_id);

            FreeList(association.stitch_ids);
        }

        /// <summary>
        /// Relies on the zeroed struct: each free routine skips null pointers, so a partly built
        /// event releases only what was allocated.
        /// </summary>
        private static unsafe void FreeEventStructure(ref cyta_event_t eventStructure)
        {
            // Free all allocated memory, irrespective of construction state
            //
            FreeAssociationID(ref eventStructure.horizontal_id);
            FreeAssociationID(ref eventStructure.vertical_id);
            FreeInstanceID(ref eventStructure.instance_id);
            FreeList(eventStructure.horizontal_context);
            FreeList(eventStructure.vertical_context);
        }

        /// <summary>
        /// Fills the scalar fields first, then builds each unmanaged part in order; if any part
        /// throws, everything built so far is freed and the exception rethrown. On success the
        /// caller owns the memory and must pass the struct to FreeEventStructure.
        /// </summary>
        private static unsafe cyta_event_t CreateEventStructure(IEvent eventObject)
        {
            cyta_event_t eventStructure;

            // Initialise some safe struct values (in case construction fails)
            //
            eventStructure = new cyta_event_t();
            eventStructure.type = (uint)eventObject.Type;
            eventStructure.reserved1 = null;
            eventStructure.blocked = eventObject.Blocked ? 1 : 0; 
            unsafe
            {
                // This is safe, because of the fixed type declaration
                eventStructure.timestamp.sec = eventObject.Timestamp.Seconds; 
                eventStructure.timestamp.usec = eventObject.Timestamp.Microseconds;
            }

            UTF8Encoding utf8 = new UTF8Encoding();

            // Populate struct.
            // 
            try
            {
                CreateAssociationID(eventObject.HorizontalID, utf8, out eventStructure.horizontal_id);
                CreateAssociationID(eventObject.VerticalID, utf8, out eventStructure.vertical_id);
                CreateInstanceID(eventObject.InstanceID, utf8, out eventStructure.instance_id);
                CreateValuesList(eventObject.HorizontalContext, utf8, out eventStructure.horizontal_context);
                CreateValuesList(eventObject.VerticalContext, utf8, out eventStructure.vertical_context);

                return eventStructure;
            }
            catch
            {
                FreeEventStructure(ref eventStructure);
                throw;
            }
        }

        internal unsafe static void Track(ref Config config, IEvent eventObject)
        {
            cyta_event_t eventStructure = CreateEventStructure(eventObject);

            try
            {
                // The event memory is freed in finally whether the native call succeeds or throws.
                CheckError(CYTA_track(config.unmanaged, ref eventStructure));
            }
            finally
            {
                FreeEventStructure(ref eventStructure);
            }
        }

        internal unsafe static int Token(ref Config config)
        {
            int tokenValue = 0;

            // The native call writes the token into tokenValue; a nonzero code throws before it is
            // returned.
            CheckError(CYTA_token(config.unmanaged, ref tokenValue));

            return tokenValue;
        }

        /// <summary>
        /// Initialises Native session, allocating required buffers
        /// </summary>
		internal unsafe static void Init(
			Server		server,
			ref Config	config)
		{
            // Passes the config pointer allocated by the Config constructor.
            CheckError(CYTA_init(config.unmanaged));
        }

		internal unsafe static void Close(ref Config config)
		{
            try
            {
                // Reset runs in finally, so the config's unmanaged memory is freed and Initialised
                // turns false even when shutdown reports an error.
                CheckError(CYTA_shutdown(config.unmanaged));
            }
            finally
            {
                config.Reset();
            }
        }
	}
}
