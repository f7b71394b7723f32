namespace IBM.Taltavel.TTAPI
{
	/// <summary>
	/// This class represents the timestamp portion of a track event.
	/// </summary>
	public class Timestamp
	{
        /// <summary>
        /// Creates an instance of Timestamp.  Use of this constructor
        /// implies that the timestamp of the track event will be the
        /// same as the current time and date, providing the field is
        /// present in a track event.
        /// </summary>
        internal Timestamp() : this(0, 0)
		{
		}

        /// <summary>
        /// Creates an instance of Timestamp specifying the seconds and
        /// microseconds. 
        /// </summary>
        /// <param name="sec">Seconds since 00:00 Coordinated 
        ///                   Universal Time (UTC):
        ///                   00:00 January 1, 1970 </param>
        /// <param name="usec">ticks in microseconds:
        ///                    999999 </param>
        internal Timestamp(uint sec, uint usec)
        {
            // The constructor does not check usec, so only the Microseconds setter enforces the
            // below-one-million range.
            m_Seconds = sec;
            m_Microseconds = usec;
        }

        /// <summary>
        /// Value such that when it is used as the Timestamp of an Event
        /// it will be set to the current time and date by the API
        /// Client Library when the library sends the Inbound, Outbound
        /// or Here Event. Each read gives a new instance, so changing one
        /// changes no other event's timestamp.
        /// </summary>
		public static Timestamp NOW
		{
			get { return new Timestamp(0, 0); }
		}

        /// <summary>
        /// A value of 0:0 is treated as "stamp with the current time" when the library sends the
        /// event.
        /// </summary>
        private uint m_Seconds, m_Microseconds;

        /// <summary>
        /// Timestamp - seconds:
        /// Seconds since 00:00 Coordinated Universal Time (UTC): 
        /// 00:00 January 1, 1970
        /// </summary>
        public uint Seconds 
        {
            get { return m_Seconds; }
            set { m_Seconds = value; }
        }

        /// <summary>
        /// Timestamp - ticks in microseconds:
        /// 999999
        /// </summary>
        public uint Microseconds 
        {
            get { return m_Microseconds; }
            set 
            {
                // Microseconds must be below 1000000; a full second has to be carried into Seconds
                // instead.
                if (value >= 1000000) 
                    throw new System.ArgumentOutOfRangeException("value >= 1000000");

                m_Microseconds = value; 
            }
        }
    }
}
