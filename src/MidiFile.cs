/*
 * Loads a Standard MIDI File into one MidiEventList per track and converts between track layouts
 * and tick formats. read opens a path or a bundled resource, checks the MThd header, then walks
 * each MTrk chunk. In each chunk, readVLValue decodes the delta times, extractMidiData decodes one
 * message at a time with running status kept in private fields, and each message is stored with
 * its absolute tick. Afterwards joinTracks can merge all tracks into one sorted track, and
 * deltaTicks or absoluteTicks switch the tick format. theTimeState and theTrackState record the
 * current form, so repeated calls do nothing.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.IO;



////////////////////////////
//
// MidiFile -- Handling Standard MIDI Files.
//

public class MidiFile 
{
    /// <summary>
    /// Byte counter that the read helpers raise and that read(string) sets to zero.
    /// </summary>
    public int readLen;

    // time states for the events in the MidiFile:
    public static int TIME_STATE_DELTA	 =	0;     // 
    public static int TIME_STATE_ABSOLUTE	 =	1;     // 

    /// <summary>
    /// One event list per track, in file order; joinTracks replaces them with a single list.
    /// </summary>
    protected List<MidiEventList> events = new List<MidiEventList>();
    protected int  ticksPerQuarterNote;   // time base of file        
    protected int  trackCount;            // number of tracks         
    public static int TRACK_STATE_SPLIT 	=0;  // for joinTracks()  
    public static int TRACK_STATE_JOINED 	=1;  // for joinTracks()  
    protected int  theTrackState;    // set by joinTracks(), splitTracks()
    protected int  theTimeState;     // set by make[Delta,Absolute]Ticks()
    /// <summary>
    /// Running-status state for extractMidiData: the last status byte seen, and the last channel
    /// status saved while a system or meta status is current. read sets both to zero at the start
    /// of every track.
    /// </summary>
    private byte __runningCommand;
    private byte __runningCommand2;
    /// <summary>
    /// Scratch buffer for the message being decoded. extractMidiData clears it on each call, and
    /// read copies its bytes into an event before the next call.
    /// </summary>
    private List<byte> __message = new List<byte>();

	/// <summary>
	/// Defaults until read succeeds: 120 ticks per quarter note, one track, split layout, absolute
	/// ticks.
	/// </summary>
	public MidiFile() 
    {
        ticksPerQuarterNote = 120;
        trackCount = 1;
        theTrackState = TRACK_STATE_SPLIT;
        theTimeState = TIME_STATE_ABSOLUTE;
    }

	~MidiFile() 
    {
        clear();
	}

    ////////////////////////////
    //
    // MidiFile::read -- read a standard MIDI file from a file stream, reached
    //     through a file name.  Must be an SMF file.
    //
    public bool read(string filename) 
    {
    readLen = 0;
    	try
	    {
            bool bAsset = filename.StartsWith("Asset://") || filename.StartsWith("asset://");
            Stream file = null;
            if (!bAsset)
            {
                // read uncompressed file:
                file = new FileStream(filename, FileMode.Open, FileAccess.Read, FileShare.Read);
            }
            else
            {
                // Both prefixes have the same length, so one Substring strips either. A missing
                // resource gives false.
                string assetpath = filename.Substring("Asset://".Length);
                TextAsset asset = Resources.Load(assetpath) as TextAsset;
                if (asset == null)
                    return false;
                file = new MemoryStream(asset.bytes);
            }
            if (file == null)
                return false;

            // Only IsolatedStorageException is caught below; other exceptions from opening or
            // reading the file reach the caller.
            try
            {
                return read(file);
            }
            finally
            {
                file.Close();
            }
        }
        catch (System.IO.IsolatedStorage.IsolatedStorageException)
        {
            return false;
        }
    }

    ////////////////////////////
    //
    // MidiFile::read -- read a standard MIDI file.  We assume that the file
    //     pointer is pointing to the beginning of the MThd chunk.
    //

    public bool read(Stream file) 
    {
        // local variables 
        int templen,mf;
        // The header must start with the bytes M, T, h, d. Any other byte, or an early end of
        // stream, makes read return false before any existing tracks are cleared.
        bool bEof = false;
        byte byt = readByte(file, out bEof);
        if ((bEof) || byt != 'M')
            return false;
        byt = readByte(file, out bEof);
        if ((bEof)  || byt != 'T') 
            return false;
        byt = readByte(file, out bEof);
        if ((bEof) || byt != 'h') 
            return false;
        byt = readByte(file, out bEof);
        if ((bEof) || byt != 'd') 
            return false;
        // The chunk length is read most significant byte first and must equal 6.
        ulong chunkLength = readBigEndian4Bytes(file, out bEof);  // chunkLength should be 6
        if ((bEof) || chunkLength != 6)
            return false;


        ushort fileformat = readBigEndian2Bytes(file, out bEof);
        if (bEof)
        {
            return false;
        }
        int format;
        // Only formats 0 and 1 are accepted; format 2 and any other value return false. A format 0
        // file must also declare exactly one track.
        switch (fileformat)
        {
            case 0: format = 0; break;
            case 1: format = 1; break;
            case 2: default:
                return false;

        }

        ushort ntracks = readBigEndian2Bytes(file, out bEof);
        if (bEof)
        {
            return false;
        }

        if (format == 0 && ntracks != 1) 
        {
            return false;
        }

        // clear any data in the MidiFile before we start.
        int numTracks = ntracks;
        // Existing tracks are dropped only once the header has passed; then one empty list is
        // created per declared track.
        clear(); 

        for (int z = 0; z < numTracks; z++)  
        {
            events.Add(new MidiEventList());
        }

        // Both branches below store the timing word unchanged as ticksPerQuarterNote.
        ushort timing = readBigEndian2Bytes(file, out bEof);

        if ((timing & 0x8000)  == 0) 
        {
            ticksPerQuarterNote = timing;
        }
        else 
        {
            ticksPerQuarterNote = timing;
        }

        // One event object is reused for every message. push_back stores a copy each time, so the
        // stored events do not share data.
        MidiEvent mev = new MidiEvent();

        for (mf=0; mf<numTracks; mf++) 
        {
            #region Loop over all tracks
            // Running status does not carry across track chunks.
            __runningCommand = 0; 
            __runningCommand2 = 0; 


            // read Track
            byt = readByte(file, out bEof);
            if ((bEof) || byt != 'M')
                return false;
            byt = readByte(file, out bEof);
            if ((bEof) || byt != 'T') 
                return false;
            byt = readByte(file, out bEof);
            if ((bEof) || byt != 'r') 
                return false;
            byt = readByte(file, out bEof);
            if ((bEof) || byt != 'k') 
                return false;
            
            // The chunk length is read but does not bound the loop. The track ends at an
            // end-of-track meta event or at end of stream, and tracklen is then reused for each
            // delta time.
            ulong tracklen = readBigEndian4Bytes(file, out bEof);
            if (bEof)
                return false;

            templen = 0;

            #region Loop over all bytes in a track
            // Delta times are summed into templen, so each event gets an absolute tick. Example:
            // deltas 0, 96, 96 give ticks 0, 96, 192.
            while(!bEof)
            {
                tracklen = readVLValue(file, out bEof);
                if (bEof)
                    break;
                templen += (int)tracklen;

                bool bErr = false;
                // A message that cannot be decoded is dropped, and reading moves on to the next
                // delta. If the stream has ended, reading that next delta sets bEof and the loop
                // stops.
                bool bRes = extractMidiData(file, out bErr);
                if (!bRes || bErr) 
                {  // could not extract MIDI command
                    continue;
                }

                mev.setMessage(__message);
                // The end-of-track meta event FF 2F is stored and closes this track's loop.
                if ((__message[0] == 0xff) && (__message[1] == 0x2F))
                {
                    mev.tick = templen;
                    mev.track = mf;
                    events[mf].push_back(mev);
                    break;
                }

                int statusByte = __message[0];
                int commandNibble = statusByte & 0xf0;
                // A program change whose program number is 105 or higher, or which is on channel
                // 9, sets an entry in the player's _listSkipTrack. The entry index is the channel
                // for track 0 and the track index for every other track.
                if (commandNibble == 0xC0)
                {
                    int ch = statusByte & 0xf;
                    bool bSkip = false;
                    int program = __message[1];
                    if (program >= 105 || ch == 9)
                        bSkip = true;
                    if (bSkip)
                    {
                        if(mf != 0)
                                ch = mf;
                            Singleton<MidiPlayer>.Instance._listSkipTrack[ch] = true;
                    }
                }
                // Every other decoded message, whether channel, meta or sysex, is stored with the
                // running absolute tick and the track index.
                if (__message[0] != 0xff && __message[0] != 0xF0)
                {
                    mev.tick = templen;
                    mev.track = mf;
                    events[mf].push_back(mev);
                }
                else
                {
                    mev.tick = templen;
                    mev.track = mf;
                    events[mf].push_back(mev);
                }
            }  
            #endregion
            #endregion  // end Track chunk
        }

        // Ticks are absolute after a successful read, whatever state the file had before.
        theTimeState = TIME_STATE_ABSOLUTE;

        return true;
    }

    ////////////////////////////
    //
    // MidiFile::getTrack -- return a pointer to a track by index number.
    //


    public MidiEventList GetTrack(int aTrack)
    {
        // An index outside 0 to getTrackCount() minus 1 throws, as List indexing does.
        return events[aTrack];
    }


    ////////////////////////////
    //
    // MidiFile::getNumTracks -- return the number of tracks in the file,
    //    not counting the tempo track (track 0).
    //

    public int getTrackCount()
    {
        // Counts every track list, track 0 included; after joinTracks this is 1.
        return events.Count;
    }

    public int getNumTracks()
    {
        return getTrackCount();
    }


    ////////////////////////////
    //
    // MidiFile::joinTracks -- combines tracks into track 1.
    //

    public void joinTracks() 
    {

         // Nothing happens if tracks are already joined or if there is only one track.
         if (getTrackState() == TRACK_STATE_JOINED) 
         {
            return;
         }

         if (getNumTracks() == 1) 
         {       // no need to join if only 1 track
             return;
         }

	 // save tick time state and convert to absolute ticks
	 // before continuing with function
         MidiEventList joinedTrack = new MidiEventList();
         int numtracks =  getNumTracks();

         // Merging needs absolute ticks so that sorting interleaves events from different tracks
         // by time. The original tick state is restored at the end.
         int ctime = getTickState();
         if (ctime == TIME_STATE_DELTA)
         {
             absoluteTicks();
         }

         for (int i = 0; i < numtracks; i++)
         {
             for (int j = 0; j < events[i].size(); j++)
             {
                 // Events are moved by reference, not copied, so their tick and track values are
                 // kept; track still names the source track.
                 joinedTrack.push_back_no_copy(events[i].GetAt(j));
             }
         }

         // The old lists are dropped only after every event is held by joinedTrack.
         clear_no_deallocate();
         events.Add(joinedTrack);

         // sortTracks orders the single merged list with sortTrack.
         sortTracks();

         if (ctime == TIME_STATE_DELTA) 
         {          // if original tick state was delta
            deltaTicks();       // then change tick state to delta
         }


         theTrackState = TRACK_STATE_JOINED;
}

    ////////////////////////////
    //
    // MidiFile::getTrackState -- return the current split/join track
    //   states in the MidiFile.
    //

    public int getTrackState() 
    {
        return theTrackState;
    }



    ////////////////////////////
    //
    // MidiFile::deltaTicks -- Convert the track tick values from
    //   absolute ticks to "delta ticks" (incremental tick times between
    //   successive events.
    //

    public void deltaTicks()
    {
         if (getTickState() == TIME_STATE_DELTA) 
         {
            return;
         }

         int i, j;
        int timeb;

         int numTracks = getNumTracks();
         int[] lasttick = new int[numTracks];


         // The first event of each track keeps its absolute tick, and each later event becomes the
         // gap to the previous one. Example: ticks 0, 96, 192 become 0, 96, 96.
         for (i = 0; i < numTracks; i++) 
         {
             lasttick[i] = 0;
             if (events[i].size() > 0)
                 lasttick[i] = events[i].GetAt(0).tick;
             else
                 continue;

             for (j=1; j < events[i].size(); j++) 
             {
                 // timeb holds the absolute tick before it is overwritten, so the next gap is
                 // measured from it.
                 timeb = events[i].GetAt(j).tick;
                 events[i].GetAt(j).tick = timeb - lasttick[i];
                 lasttick[i] = timeb;
             }

         }

         theTimeState = TIME_STATE_DELTA;
    }

    ////////////////////////////
    //
    // MidiFile::absoluteTicks -- Convert the track tick values from
    //   incremental tick values to absolute tick values.
    //

    public void absoluteTicks() 
    {
        if (getTickState() == TIME_STATE_ABSOLUTE) 
        {
           return;
        }

        int numTracks = getNumTracks();
        int[] lasttick = new int[numTracks];

        int i, j;
        for (i = 0; i < numTracks; i++) 
        {
            lasttick[i] = 0;

            if (events[i].size() > 0)
                lasttick[i] = events[i].GetAt(0).tick;
            else
                continue;

            // A running sum undoes deltaTicks: 0, 96, 96 become 0, 96, 192. The first event is
            // left as it is in both directions.
            for (j = 1; j < events[i].size(); j++) 
            {
                lasttick[i] += events[i].GetAt(j).tick;
                events[i].GetAt(j).tick = lasttick[i];
            }

        }

        theTimeState = TIME_STATE_ABSOLUTE;
    }




    ////////////////////////////
    //
    // MidiFile::getTickState -- returns TIME_STATE_DELTA if the track
    //   data is in delta tics for the time domain, and 
    //   TIME_STATE_ABSOLUTE if the data is in absolute ticks.
    //


    public int getTickState()
    {
        return theTimeState;
    }



    ////////////////////////////
    //
    // MidiFile::clear -- erases all tracks from the MidiFile.
    //

    public void clear() 
    {
        events.Clear();
        theTrackState = TRACK_STATE_SPLIT;
    }



    ////////////////////////////
    //
    // MidiFile::getTicksPerQuarterNote returns the ticks per quarter note
    //  value of the file.
    //


    public int getTicksPerQuarterNote() 
    {
        return ticksPerQuarterNote;
    }

    /// <summary>
    /// Orders events by tick. At equal ticks it puts non-meta events before meta events,
    /// end-of-track after other meta events, pitch bend before note-on, and a 0x80 note-off before
    /// a note-on, so a key released and struck on the same tick ends before it restarts. List.Sort
    /// is not stable, so events the comparer calls equal may change order.
    /// </summary>
    public void sortTrack(MidiEventList trackData)
    {
        trackData._list.Sort((MidiEvent aevent, MidiEvent bevent) =>
           {
               if (aevent.tick > bevent.tick)
               {
                   return 1;
               }
               else if (aevent.tick < bevent.tick)
               {
                   return -1;
               }

               if (aevent.GetAt(0) == 0xff && bevent.GetAt(0) != 0xff)
               {
                   return 1;
               }
               if (bevent.GetAt(0) == 0xff && aevent.GetAt(0) != 0xff)
               {
                   return -1;
               }
               // When both events are meta events, an end-of-track event goes after the other one;
               // two end-of-track events are equal.
               if (aevent.GetAt(0) == 0xff && aevent.GetAt(1) == 0x2f && bevent.GetAt(1) == 0x2f)
               {
                   return 0;
               }
               if (bevent.GetAt(0) == 0xff && bevent.GetAt(1) == 0x2f)
               {
                   return -1;
               }
               if (aevent.GetAt(0) == 0xff && aevent.GetAt(1) == 0x2f)
               {
                   return 1;
               }

               if ((aevent.GetAt(0) & 0xf0) == 0xe0 && (bevent.GetAt(0) & 0xf0) == 0x90)
               {
                   return -1;
               }
               if ((aevent.GetAt(0) & 0xf0) == 0x90 && (bevent.GetAt(0) & 0xf0) == 0xe0)
               {
                   return 1;
               }
               if ((aevent.GetAt(0) & 0xf0) == 0x90 && (bevent.GetAt(0) & 0xf0) == 0x80)
               {
                   return 1;
               }
               if ((aevent.GetAt(0) & 0xf0) == 0x80 && (bevent.GetAt(0) & 0xf0) == 0x90)
               {
                   return -1;
               }

               return 0;
           });
    }
    ////////////////////////////
    //
    // MidiFile::sortTracks -- sort each track in a MidiFile object.
    //

    public void sortTracks() 
    {
        for (int i = 0; i < getTrackCount() ; i++) 
        {
            sortTrack(events[i]);
        }
    }

    ////////////////////////////
    //
    // MidiFile::extractMidiData -- read the next command that was
    // stored in the MIDI file.
    //


    public bool extractMidiData(Stream file, out bool bErr)
    {
        // The decoded message is built in __message. A channel message is its status byte followed
        // by its data bytes; a meta message is FF, type, a length byte and the data. The method
        // returns false at end of stream, or when a data byte arrives before any status. bErr
        // marks a running-status fallback.
        __message.Clear();
        byte trackbyte;
        bool alreadyread;

        bErr = false;
        bool bEof = false;

        trackbyte = readByte(file, out bEof);
        if (bEof)
            return false;
        // A byte below 0x80 is a data byte, so the previous status applies and this byte is the
        // first data byte.
        if (trackbyte < 0x80)
        {  // simple data byte, so running status is used
            alreadyread = true; // first data byte was read by mistake

            if (__runningCommand == 0)  
            { 
                // error: running status reached before any command
                return false;
            }
            // A data byte cannot follow a system or meta status, so the saved channel status is
            // restored. Without a saved status, note-off 0x80 is assumed and bErr is set, which
            // makes read drop the message.
            if (__runningCommand >= 0xF0)
            { // in a real command
                if (__runningCommand2 != 0 && __runningCommand2 < 0xF0) 
                {
                    __runningCommand = __runningCommand2;
                } 
                else 
                {
                    __runningCommand = 0x80;
                    bErr = true;
                    // error: command unavailable for running status
                }
            }
        }
        else
        {  
            // command byte
            if (trackbyte > 0xf0        // real-time or system command  and 
                && __runningCommand < 0xf0    // previous running command and  
                && __runningCommand != 0) 
            {  // previous command was not real-time or system command
                // A system or meta status above 0xF0 keeps the current channel status in
                // __runningCommand2, so running status can resume after it. Example: 90 3C 40,
                // then a meta event, then after the next delta 3E 40, which decodes as 90 3E 40.
                __runningCommand2 = __runningCommand; // save the running command
                                                 // to eventually restore after
                                                 // the RT command
            }

            __runningCommand = trackbyte;  
            alreadyread = false;
        }
        __message.Add(__runningCommand);
        if (alreadyread)
            __message.Add(trackbyte);

        // Under running status one data byte is already in __message, so one fewer byte is read
        // below.
        switch (__runningCommand & 0xf0) 
        {
            case 0x80:      // note off         (2 bytes of info)
            case 0x90:      // note on          (2 bytes of info)
            case 0xa0:      // aftertouch       (2 bytes of info)
            case 0xb0:      // cont. controller (2 bytes of info)
            case 0xe0:      // pitch bend       (2 bytes of info)
                trackbyte = readByte(file, out bEof);
                if (bEof)
                    return false;
                __message.Add(trackbyte);
                if (!alreadyread)
                {
                    trackbyte = readByte(file, out bEof);
                    if (bEof)
                        return false;
                    __message.Add(trackbyte);
                }
                break;

            case 0xc0:      // patch change     (1 bytes of info)
            case 0xd0:      // channel pressure (1 bytes of info)
                if (!alreadyread)
                {
                    trackbyte = readByte(file, out bEof);
                    if (bEof)
                        return false;
                    __message.Add(trackbyte);
                }
                break;

            case 0xf0:      // Meta-event or sysex
                switch (__runningCommand) {
                    case 0xff:      // Meta event
                      if (!alreadyread)
                        {
                            trackbyte = readByte(file, out bEof);
                            if (bEof)
                                return false;
                            __message.Add(trackbyte);
                        }
                        // The meta length is a variable-length value; its low byte is kept, so a
                        // tempo event, FF 51 03 plus three bytes, gives the six-byte form that
                        // isTempo expects.
                        int datalen = (int)readVLValue(file, out bEof);
                        if (bEof)
                            return false;

                        __message.Add((byte)datalen);

                        for (int di = 0; di < datalen; di++)  
                        {
                            trackbyte = readByte(file, out bEof);
                            if (bEof)
                                return false;
                            __message.Add(trackbyte);
                        }
                        break;

                    case 0xf0:      // Sysex event
                    case 0xf7:      // Sysex escape event
                        // The sysex length is a variable-length value and is not stored, so
                        // __message holds the status byte followed by the payload.
                        int length = (int)readVLValue(file, out bEof);   // read in the full length of the message:
                        if (bEof)
                            return false;

                        for (int z = 0; z < length; z++)   // put it in the midimessage
                        {
                            trackbyte = readByte(file, out bEof);
                            if (bEof)
                                return false;
                            __message.Add(trackbyte);
                        }
                        break;
                     // Other system statuses get no data bytes here.
                     default:
                        break;
                }
                break;
             default:
                return false;
        }

        return true;
    }

    ////////////////////////////
    //
    // MidiFile::readVLValue -- read in a variable length value.
    //

    public ulong readVLValue(Stream file, out bool bEof)
    {
        // Reads bytes until one has its high bit clear, up to five bytes; unused slots stay zero.
        // An over-long value is reported through bEof, which ends the current track in read.
        bEof = false;
        byte[] array = new byte[5];

        for (int i = 0; i < 5; i++) 
        {
            array[i] = readByte(file, out bEof);
            if (bEof)
                return 0;
            if (array[i] < 128)
                break;
        }

        return unpackVLV(array[0],array[1],array[2],array[3],array[4], out bEof);
    }


////////////////////////////
//
// unpackVLV -- read bytes from track stream (char*) and return
//     the extracted VLV number.  This algorithm should be portable
//     between big-endian and little-endian machines.	Also sets
//     the number of bytes read.
//

    public ulong unpackVLV(byte a, byte b,byte c,byte d,byte e,out bool bErr)
    {
        bErr = false;
        // A fifth byte with its high bit set means the value does not end within five bytes, so 0
        // is returned with bErr set. This check also guarantees that the scan below stops by index
        // 4.
        if (e > 0x7f)//(array[ 4 ] >= 0x80) 
        {
            // VLV using more than 32 bits or 4 bytes
            bErr = true;
            return 0;
        }

        byte[] array = new byte[5];
        array[0] = a;
        array[1] = b;
        array[2] = c;
        array[3] = d;
        array[4] = e;
        int i = 0;
        while (array[i] > 0x7f && i < 5)
        {
            i++;
        }

        // It is believed at the point the pointer 'i' will be
        // pointing to the last byte in the VLV
        i++;
        // Each byte adds its low seven bits, most significant first. Example: 81 48 gives (1 << 7)
        // | 0x48 = 200.
        ulong output = 0;
        for (int j = 0; j < i; j++) 
        {
            output <<= 7;
            output |= (ulong)(array[ j ] & 0x7f);
        }

        return output;
    }

    ////////////////////////////
    //
    // MidiFile::clear_no_deallocate -- frees all MIDI data in the MidiFile
    //   structure without deallocation track pointers so that the Lisp
    //   language interface can work more efficiently.
    //

    public void clear_no_deallocate() 
    {
        events.Clear();
    }


    ////////////////////////////
    //
    // readBigEndian4Bytes -- read a 32-bit integer from a MIDI
    // file.
    //

    public ulong readBigEndian4Bytes(Stream file, out bool bEof)
    {
        bEof = false;
        byte[] array = new byte[4];

        for (int i = 0; i < 4; i++) 
        {
            array[i] = readByte(file, out bEof);
            if (bEof)
                return 0;
        }
        // The bytes are combined most significant first, as MIDI stores them: 00 00 00 06 gives 6.
        return array[3] | ((ulong)array[2] << 8) | ((ulong)array[1] << 16) | ((ulong)array[0] << 24);
    }

    ////////////////////////////
    //
    // readBigEndian2Bytes -- read a 16 bit integer from a MIDI file.
    //

    public ushort readBigEndian2Bytes(Stream file, out bool bEof)
    {
        bEof = false;
        byte[] array = new byte[2];

        for (int i = 0; i < 2; i++) 
        {
            array[i] = readByte(file, out bEof);
            if (bEof)
                return 0;
        }
        // Also most significant byte first: 00 01 gives 1.
        return (ushort)(array[1] | (array[0] << 8));
    }

    public byte readByte(Stream file, out bool bEof)
    {
        bEof = false;
        byte[] array = new byte[1];
        // Stream.Read returns 0 at end of stream. bEof is then set and 0 is returned, so callers
        // must test bEof rather than the returned value.
        int i = file.Read(array, 0, 1);
        if (i < 1)
        {
            bEof = true;
            return 0;
        }
        readLen++;
        return array[0];
    }

}
