using System;
using System.Collections.Generic;

namespace IxdeTec
{
    // One window's tabs: which is showing, and the two halves when two of them stand side by side.
    public class TabGroup
    {
        public int Id;
        public readonly List<WriterWindow> Tabs = new List<WriterWindow>();
        public WriterWindow Active;
        // The split: the host window carries the guest's page beside its own.
        public WriterWindow Host;
        public WriterWindow Guest;
        public DateTime Used = DateTime.Now;
        public bool ClosingAll;
        // The two halves scroll together.
        public bool Together;

        public bool Paired { get { return Host != null && Guest != null; } }
        public WriterWindow Left { get { return !Paired ? null : Host.SplitGuestLeft ? Guest : Host; } }
        public WriterWindow Right { get { return !Paired ? null : Host.SplitGuestLeft ? Host : Guest; } }
    }
}
