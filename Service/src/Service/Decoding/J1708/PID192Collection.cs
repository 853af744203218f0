using System;
using System.Diagnostics;

using Service.Data;

namespace Service.Decoding.J1708
{
    /// <summary>
    /// Keeps partially received PID 192 multi-packet messages, keyed by MID and inner PID, until
    /// all their sections have arrived.
    /// </summary>
    public class PID192Collection : System.Collections.CollectionBase
    {

        /// <summary>
        /// Adds one PID 192 section to the collection. Returns COMPLETE when the last section
        /// lands, NEED_MORE_SECTIONS while still waiting, and INVALID otherwise.
        /// </summary>
        public PID192Status InsertSection(ref J1587Message msg)
        {
            int nOffset = 0;
            PID192Status status = PID192Status.PID192_INVALID;

            if (msg.Message != null && msg.MessageSize > 0)
            {
                if (msg.Message[nOffset++] == 192)
                {
                    // extract header info
                    int nLength = msg.Message[nOffset++];
                    byte pidMulti = msg.Message[nOffset++];
                    // The low nibble holds the section index and the high nibble the last section
                    // index; 0x21, for example, means section 1 of 2.
                    byte section = (byte)(msg.Message[nOffset] & 0x0f);
                    byte totalSection = (byte)((msg.Message[nOffset++] & 0xf0) >> 4);


                    for (int i = 0; i < Count; i++)
                    {
                        PID192Message message = List[i] as PID192Message;


                        // Only an entry that is still collecting can take the section; a completed
                        // entry waiting to be read never matches.
                        if (message.MID == msg.MID && message.PID == pidMulti && message.Status == PID192Status.PID192_NEED_MORE_SECTIONS)
                        {
                            // check validity
                            if (message.CurrentSection + 1 != section || message.TotalSections != totalSection)
                            {
                                // invalid section insert -- we are expecting maybe section 2 but got 1,3.... clean it up
                                // this is a simple out here.... will not allow for multiple section identical;
                                // a section 0 restarts the message below
                                List.RemoveAt(i);
                                if (section != 0)
                                    return PID192Status.PID192_INVALID;
                                break;
                            }

                            // just double check we are doing array copies correctly
                            if (nLength - 2 > message.Message.Length - message.DataElement) // remember section adds 2 bytes to the data element and length
                            {
                                List.RemoveAt(i); // invalid section insert 
                                return PID192Status.PID192_INVALID;
                            }
                            Array.Copy(msg.Message, nOffset, message.Message, message.DataElement, nLength - 2);

                            message.CurrentSection = section;
                            message.DataElement += (byte)(nLength - 2);  // compensate for extra bytes added by section


                            // The message is complete when the section index equals the announced
                            // total, so totals count from zero.
                            if (message.CurrentSection == message.TotalSections)
                                status = message.Status = PID192Status.PID192_COMPLETE; // we have all the data for this message!
                            else
                                status = message.Status = PID192Status.PID192_NEED_MORE_SECTIONS;
                            break; // break out of for loop -- we found our match!
                        }
                    }


                    // Section 0 starts a new message. It is handled after the loop, so a repeated
                    // section 0 replaces the entry still collecting.
                    if (section == 0 && totalSection >= 1)
                    {
                        PID192Message newMessage = new PID192Message();

                        // new message
                        int actualPIDDataLength = msg.Message[nOffset++]; // actual data -- new variable to track better. nLength is used in subsequent sections to calulate how much data to pull out

                        // Only total data lengths from 18 to 239 are accepted.
                        if (actualPIDDataLength > 17 && actualPIDDataLength <= 239)  // some sanity checking guys
                        {
                            // The buffer reserves two bytes in front of the data for the PID and
                            // the total length.
                            newMessage.Message = new byte[actualPIDDataLength + 2];

                            newMessage.CurrentSection = section;
                            newMessage.TotalSections = totalSection;
                            status = newMessage.Status = PID192Status.PID192_NEED_MORE_SECTIONS;
                            newMessage.MID = msg.MID; // always set MID
                            newMessage.PID = pidMulti;

                            newMessage.Message[0] = pidMulti;
                            newMessage.Message[1] = (byte)actualPIDDataLength;

                            newMessage.DataElement = 2;
                            // The first section also carries the total length byte, so its payload
                            // is nLength - 3.
                            Array.Copy(msg.Message, nOffset, newMessage.Message, newMessage.DataElement, nLength - 3); // looks like we get across another byte that needs to be excluded!
							newMessage.DataElement += nLength - 3;
                            List.Add(newMessage);
                        }
                        else
                        {
                            Trace.WriteLine($"Invalid 192 first packet. actualPIDDataLength = {actualPIDDataLength}");
                            status = PID192Status.PID192_INVALID;
                        }
                    }

                }
            }
            return status;
        }

        /// <summary>
        /// Copies a completed entry into msg and removes it from the collection. If no entry is
        /// complete, msg is left as it was.
        /// </summary>
        public void GetCompletedMessage(ref J1587Message msg)
        {
            for (int i = 0; i < List.Count; i++)
            {
                PID192Message message = List[i] as PID192Message;
                if (message != null && message.Status == PID192Status.PID192_COMPLETE)
                {
                    msg.MID = message.MID;
                    msg.PID = message.PID;
                    msg.Message = new byte[message.MessageSize];
                    Array.Copy(message.Message, msg.Message, message.MessageSize);
                    msg.SystemTimeMessageReceived = DateTime.Now;
                    // RemoveAt during this forward loop skips the entry that moves into index i.
                    List.RemoveAt(i);
                }
            }      
        }

    }


    /// <summary>
    /// One partial multi-packet message. DataElement is the next write position in Message.
    /// </summary>
    public class PID192Message : J1587Message
    {
        public int CurrentSection { get; set; }
        public int TotalSections { get; set; }
        public PID192Status Status { get; set; }
        public int DataElement { get; set; }

        public PID192Message() : base()
        {
            CurrentSection = 0;
            TotalSections = 0;
            DataElement = 0;
            Status = PID192Status.PID192_INVALID;
        }
    }
}
