/*
 * Records input for replay as two frame-ordered lists, key presses with a code and value and state
 * changes with a 3D vector, and serializes them with protobuf. AddPress and AddState append events
 * and store each one's frame gap to the previous event. ReadPress and ReadState each walk their
 * list with a separate cursor, returning the event for the current frame and advancing. The Seek
 * methods move the cursors forward or back, and ResetToFrame cuts off everything from a frame on.
 * The last frame passed to the read, seek-back or reset methods is kept for TrimEvents.
 */
using System;
using System.Collections.Generic;
using ProtoBuf;

namespace Client
{
    [ProtoContract]
    public class KeyEventStream
    {
        /// <summary>
        /// Frame is absolute; FrameDelta is the gap to the previous press at the time this one was
        /// added.
        /// </summary>
        [ProtoContract]
        public struct KeyPressEvent
        {
            [ProtoMember(1)]
            public int Frame;

            [ProtoMember(2)]
            public int FrameDelta;

            [ProtoMember(3)]
            public int KeyCode;

            [ProtoMember(4)]
            public float Value;
        }

        [ProtoContract]
        public struct KeyStateChange
        {
            [ProtoMember(1)]
            public int Frame;

            [ProtoMember(2)]
            public int FrameDelta;

            [ProtoMember(3)]
            public ClientUpdate.Vector3D State;
        }

        /// <summary>
        /// Presses at or after this frame are dropped by TrimEvents. ReadPress, SeekPressBack and
        /// ResetToFrame set it.
        /// </summary>
        private int pressFrame;

        /// <summary>
        /// State counterpart of pressFrame, set by ReadState, SeekStateBack and ResetToFrame.
        /// </summary>
        private int stateFrame;

        [ProtoMember(3)]
        protected int pressCountBackup;

        /// <summary>
        /// Index of the next press ReadPress will test; it equals the count once all presses are
        /// read.
        /// </summary>
        protected int pressReadIndex;

        [ProtoMember(4)]
        protected int stateCountBackup;

        [ProtoMember(2)]
        protected List<KeyPressEvent> pressEvents = new List<KeyPressEvent>();

        [ProtoMember(5)]
        protected List<KeyStateChange> stateEvents = new List<KeyStateChange>();

        protected int stateReadIndex;

        private int formatVersion;

        public const char Delimiter = 'ÿ';

        private const int CurrentFormatVersion = 2;

        /// <summary>
        /// Contract field 1. The constructor sets it to CurrentFormatVersion, and deserialization
        /// can then replace it with the stored value.
        /// </summary>
        [ProtoMember(1)]
        public int FormatVersion
        {
            get
            {
                return formatVersion;
            }

            protected set
            {
                formatVersion = value;
            }
        }

        public KeyEventStream()
        {
            FormatVersion = CurrentFormatVersion;
        }

        /// <summary>
        /// Re-adds l's events through AddPress and AddState, so their FrameDelta values are
        /// recomputed against this stream's last events. A null l is ignored.
        /// </summary>
        public void Append(ref KeyEventStream l)
        {
            if (l == null)
            {
                return;
            }

            for (int i = 0; i < l.GetPressEvents().Count; i++)
            {
                KeyPressEvent pressEvent = l.GetPressEvents()[i];
                AddPress(pressEvent.Frame, pressEvent.KeyCode, pressEvent.Value);
            }

            for (int j = 0; j < l.stateEvents.Count; j++)
            {
                AddState(l.stateEvents[j].Frame, l.stateEvents[j].State);
            }
        }

        /// <summary>
        /// Clears both lists and rewinds the cursors. pressFrame, stateFrame and FormatVersion keep
        /// their values.
        /// </summary>
        public void Reset()
        {
            pressReadIndex = 0;
            stateReadIndex = 0;
            pressCountBackup = 0;
            stateCountBackup = 0;
            pressEvents.Clear();
            stateEvents.Clear();
        }

        public void ResetToFrame(int l)
        {
            pressFrame = l;
            stateFrame = l;
            TrimEvents();
        }

        /// <summary>
        /// Walks each list from the end, removing events at or after the stored frame and stopping
        /// at the first earlier one, so it relies on frames rising along the list. If any press was
        /// removed, two presses with key code 255 are appended, value 1 then 0, at the frame of the
        /// last kept press (0 if none remain). Example: presses at 5, 8, 12 with pressFrame 10
        /// become 5, 8, 8, 8.
        /// </summary>
        public void TrimEvents()
        {
            int count = pressEvents.Count;
            int num = 0;
            for (int i = pressEvents.Count - 1; i >= 0; i--)
            {
                if (pressEvents[i].Frame >= pressFrame)
                {
                    pressEvents.RemoveAt(i);
                }
                else
                {
                    num = pressEvents[i].Frame;
                    break;
                }
            }

            for (int j = stateEvents.Count - 1; j >= 0; j--)
            {
                if (stateEvents[j].Frame >= stateFrame)
                {
                    stateEvents.RemoveAt(j);
                }
                else
                {
                    break;
                }
            }

            stateReadIndex = stateEvents.Count;
            int count2 = pressEvents.Count;
            if (count2 < count)
            {
                AddPress(num, 255, 1f);
                AddPress(num, 255, 0f);
            }

            // Set after the pair is appended, so the next ReadPress finds nothing to return.
            pressReadIndex = pressEvents.Count;
        }

        /// <summary>
        /// Copies the events with l &lt;= Frame &lt; m into a new stream. FrameDelta is recomputed,
        /// so the first copied event's delta equals its frame.
        /// </summary>
        public KeyEventStream CopyRange(int l, int m)
        {
            var stream = new KeyEventStream();
            for (int i = 0; i < pressEvents.Count; i++)
            {
                if (pressEvents[i].Frame >= l)
                {
                    if (pressEvents[i].Frame < m)
                    {
                        stream.AddPress(pressEvents[i].Frame, pressEvents[i].KeyCode, pressEvents[i].Value);
                    }
                }
            }

            for (int j = 0; j < stateEvents.Count; j++)
            {
                if (stateEvents[j].Frame >= l)
                {
                    if (stateEvents[j].Frame < m)
                    {
                        stream.AddState(stateEvents[j].Frame, stateEvents[j].State);
                    }
                }
            }

            return stream;
        }

        public int PressEventCount()
        {
            return pressEvents.Count;
        }

        public KeyPressEvent GetPressEvent(int l)
        {
            return pressEvents[l];
        }

        /// <summary>
        /// Steps the state cursor forward at least once, then stops at the first event with Frame
        /// &gt;= l, or on the last event if none qualifies. The event at the starting index is
        /// never tested, and an empty list is left alone. Example: frames 2, 5, 9, cursor 0, l 6
        /// ends at index 2.
        /// </summary>
        public void SeekStateFrame(int l)
        {
            if (stateEvents.Count == 0)
            {
                return;
            }

            if (stateReadIndex >= stateEvents.Count)
            {
                stateReadIndex = stateEvents.Count - 1;
            }

            bool flag;
            do
            {
                flag = true;
                stateReadIndex++;
                if (stateReadIndex >= stateEvents.Count)
                {
                    stateReadIndex = stateEvents.Count - 1;
                    flag = false;
                    continue;
                }

                KeyStateChange stateChange = stateEvents[stateReadIndex];
                int num = stateChange.Frame;
                if (num >= l)
                {
                    flag = false;
                }
            } while (flag);
        }

        /// <summary>
        /// The same forward search as SeekStateFrame, run over the presses.
        /// </summary>
        public void SeekPressFrame(int l)
        {
            if (PressEventCount() == 0)
            {
                return;
            }

            if (pressReadIndex >= PressEventCount())
            {
                pressReadIndex = PressEventCount() - 1;
            }

            bool flag;
            do
            {
                flag = true;
                pressReadIndex++;
                if (pressReadIndex >= PressEventCount())
                {
                    pressReadIndex = PressEventCount() - 1;
                    flag = false;
                    continue;
                }

                if (pressEvents[pressReadIndex].Frame >= l)
                {
                    flag = false;
                }
            } while (flag);
        }

        public List<KeyPressEvent> GetPressEvents()
        {
            return pressEvents;
        }

        /// <summary>
        /// Larger of the last press frame and the last state frame, or 0 when both lists are empty.
        /// Taking the last element as the largest relies on frames rising.
        /// </summary>
        public int GetLastFrame()
        {
            int num = 0;
            if (PressEventCount() > 0)
            {
                num = pressEvents[PressEventCount() - 1].Frame;
            }

            if (stateEvents.Count > 0)
            {
                if (stateEvents[stateEvents.Count - 1].Frame > num)
                {
                    return stateEvents[stateEvents.Count - 1].Frame;
                }
            }

            return num;
        }

        /// <summary>
        /// Returns -1 once every press has been read.
        /// </summary>
        public int GetNextPressFrame()
        {
            if (pressReadIndex >= PressEventCount())
            {
                return -1;
            }

            return pressEvents[pressReadIndex].Frame;
        }

        public List<KeyStateChange> GetStateEvents()
        {
            return stateEvents;
        }

        /// <summary>
        /// FrameDelta is the gap to the current last press, or the frame itself for the first
        /// press. Example: adding at 10 and then 14 gives deltas 10 and 4.
        /// </summary>
        public void AddPress(int l, int m, float n)
        {
            var pressEvent = new KeyPressEvent();
            pressEvent.Frame = l;
            pressEvent.KeyCode = m;
            pressEvent.Value = n;
            int num = 0;
            if (pressEvents.Count > 0)
            {
                num = pressEvents[pressEvents.Count - 1].Frame;
            }

            pressEvent.FrameDelta = l - num;
            pressEvents.Add(pressEvent);
        }

        public void AddState(int l, ClientUpdate.Vector3D m)
        {
            var stateChange = new KeyStateChange();
            int num = 0;
            if (stateEvents.Count > 0)
            {
                num = stateEvents[stateEvents.Count - 1].Frame;
            }

            stateChange.Frame = l;
            stateChange.FrameDelta = l - num;
            stateChange.State = m;
            stateEvents.Add(stateChange);
        }

        /// <summary>
        /// Returns the press under the cursor only when its Frame equals l, advancing one event per
        /// call, so several presses on one frame need repeated calls. If l is already past the
        /// event's frame, an error is logged. On any miss the cursor stays put, m is -1 and n is 0.
        /// l is stored as pressFrame for TrimEvents.
        /// </summary>
        public bool ReadPress(int l, out int m, out float n)
        {
            pressFrame = l;
            m = -1;
            n = 0f;
            if (pressReadIndex >= PressEventCount())
            {
                return false;
            }

            KeyPressEvent pressEvent = pressEvents[pressReadIndex];
            if (pressEvent.Frame == l)
            {
                m = pressEvent.KeyCode;
                n = pressEvent.Value;
                pressReadIndex++;
            }
            else
            {
                if (l > pressEvent.Frame)
                {
                    Core.Logger.LogError(string.Concat(new object[]
                    {
                        "KeyEventStream::ReadEvent: missed events, frame=",
                        l,
                        ", event=",
                        pressEvent.Frame,
                    }), null);
                }

                return false;
            }

            return true;
        }

        /// <summary>
        /// State counterpart of ReadPress; m is Vector3D.Zero on a miss.
        /// </summary>
        public bool ReadState(int l, out ClientUpdate.Vector3D m)
        {
            stateFrame = l;
            m = ClientUpdate.Vector3D.Zero;
            if (stateReadIndex >= stateEvents.Count)
            {
                return false;
            }

            KeyStateChange stateChange = stateEvents[stateReadIndex];
            if (stateChange.Frame == l)
            {
                m = stateChange.State;
                stateReadIndex++;
            }
            else
            {
                if (l > stateChange.Frame)
                {
                    Core.Logger.LogError(string.Concat(new object[]
                    {
                        "KeyEventStream::ReadState: missed events, frame=",
                        l,
                        ", event=",
                        stateChange.Frame,
                    }), null);
                }

                return false;
            }

            return true;
        }

        /// <summary>
        /// Moves the state cursor back to the first event with Frame &gt;= l by stepping backward
        /// until it meets an earlier frame, and stores l as stateFrame. Example: frames 2, 5, 9,
        /// cursor 3, l 6. The cursor goes to 2 (frame 9 is not earlier), then to 1 (frame 5 &lt;
        /// 6), then steps forward and ends at 2. If the cursor is past the end and even the last
        /// frame is below l, it goes back to the end.
        /// </summary>
        public void SeekStateBack(int l)
        {
            stateFrame = l;
            if (stateEvents.Count == 0)
            {
                return;
            }

            if (stateReadIndex >= stateEvents.Count)
            {
                stateReadIndex = stateEvents.Count - 1;
                if (stateEvents[stateReadIndex].Frame < l)
                {
                    stateReadIndex++;
                    return;
                }
            }

            bool flag;
            do
            {
                flag = true;
                stateReadIndex--;
                if (stateReadIndex < 0)
                {
                    stateReadIndex = 0;
                    flag = false;
                    continue;
                }

                KeyStateChange stateChange = stateEvents[stateReadIndex];
                int num = stateChange.Frame;
                if (num < l)
                {
                    stateReadIndex++;
                    flag = false;
                }
            } while (flag);
        }

        /// <summary>
        /// Moves both read cursors back to frame l, e.g. 0 to play a recorded run from its start.
        /// </summary>
        public void SetPosition(int l)
        {
            SeekPressBack(l);
            SeekStateBack(l);
        }

        /// <summary>
        /// Press counterpart of SeekStateBack; l is stored as pressFrame.
        /// </summary>
        public void SeekPressBack(int l)
        {
            pressFrame = l;
            if (PressEventCount() == 0)
            {
                return;
            }

            if (pressReadIndex >= PressEventCount())
            {
                pressReadIndex = PressEventCount() - 1;
                if (pressEvents[pressReadIndex].Frame < l)
                {
                    pressReadIndex++;
                    return;
                }
            }

            bool flag;
            do
            {
                flag = true;
                pressReadIndex--;
                if (pressReadIndex < 0)
                {
                    pressReadIndex = 0;
                    flag = false;
                    continue;
                }

                KeyPressEvent pressEvent = pressEvents[pressReadIndex];
                if (pressEvent.Frame < l)
                {
                    pressReadIndex++;
                    flag = false;
                }
            } while (flag);
        }
    }
}
