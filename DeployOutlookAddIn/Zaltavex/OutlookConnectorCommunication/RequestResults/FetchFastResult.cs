/*
 * Result of a fast fetch: the fetched items plus a Vanished string (empty by default) and a ModSeq
 * value (0 by default).
 */
using Zaltavex.OutlookConnectorObjects.Objects;
using System;
using System.Collections.Generic;

namespace Zaltavex.OutlookConnectorCommunication.RequestResults
{
    public class FetchFastResult
    {
        public List<Item> Items { get; private set; }
        public String Vanished { get; set; }
        public Int64 ModSeq { get; set; }
        public FetchFastResult()
        {
            Items = new List<Item>();
            Vanished = String.Empty;
            ModSeq = 0;
        }
    }
}
