namespace IBM.Taltavel.TTAPI
{
	/// <summary>
	/// This class enumerates all possible types of track event.
	/// </summary>
	public enum EventType
    {
        /// <summary>
        /// start event
        /// </summary>
        STARTED = 0x00000000, 

        /// <summary>
        /// here event
        /// </summary>
        HERE = 0x00000001, 

        /// <summary>
        /// inbound event
        /// </summary>
        INBOUND = 0x00000002, 

        /// <summary>
        /// outbound event
        /// </summary>
        OUTBOUND = 0x00000003, 

        /// <summary>
        /// finish event
        /// </summary>
        FINISHED = 0x00000004,

        /// <summary>
        /// start_inbound event
        /// </summary>
        STARTED_INBOUND = 0x00000005,

        /// <summary>
        /// finish_outbound event
        /// </summary>
        OUTBOUND_FINISHED = 0x00000006,

        /// <summary>
        /// finish_inbound event
        /// </summary>
        INBOUND_FINISHED = 0x00000007,

        /// <summary>
        /// commit event
        /// </summary>
        COMMIT = 0x00000008,

        /// <summary>
        /// rollback event
        /// </summary>
        ROLLBACK = 0x00000009,

        /// <summary>
        /// inbound request event
        /// </summary>
        INBOUND_REQUEST = 0x0000000a,

        /// <summary>
        /// inbound response event
        /// </summary>
        INBOUND_RESPONSE = 0x0000000b,

        /// <summary>
        /// outbound request event
        /// </summary>
        OUTBOUND_REQUEST = 0x0000000c,

        /// <summary>
        /// outbound response event
        /// </summary>
        OUTBOUND_RESPONSE = 0x0000000d,

        /// <summary>
        /// start_inbound request event
        /// </summary>
        STARTED_INBOUND_REQUEST = 0x0000000e,

        /// <summary>
        /// start_inbound response event
        /// </summary>
        STARTED_INBOUND_RESPONSE = 0x0000000f,

        /// <summary>
        /// finished_outbound request event 
        /// </summary>
        OUTBOUND_FINISHED_REQUEST = 0x00000010,

        /// <summary>
        /// finish_outbound response event 
        /// </summary>
        OUTBOUND_FINISHED_RESPONSE = 0x00000011,

        /// <summary>
        /// finish_inbound request event
        /// </summary>
        INBOUND_FINISHED_REQUEST = 0x00000012,

        /// <summary>
        /// finish_inbound response event
        /// </summary>
        INBOUND_FINISHED_RESPONSE = 0x00000013
    }
}
