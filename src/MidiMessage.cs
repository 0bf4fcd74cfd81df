/*
 * Stores one MIDI message as a byte list, status byte first, and reads or builds it. Type tests
 * check the status nibble together with an exact byte count, so a message padded or cut to the
 * wrong length is not recognized. Getters return -1 when a field is missing or the message type
 * does not fit. Setters pad with zero bytes as needed. Tempo helpers read and write the six-byte
 * FF 51 03 meta form and convert it to seconds, beats per minute and tick rates.
 */
using System;
using System.Collections.Generic;

public class MidiMessage 
{
    /// <summary>
    /// Raw bytes as read from the file: index 0 is the status byte, and the rest are data bytes.
    /// </summary>
    public List<byte> _data = new List<byte>();

	public MidiMessage()				
	{
        _data.Clear();
	}


	public MidiMessage(int command)
	{
        _data.Clear();

        _data.Add((byte)command);
	}

	public MidiMessage(int command, int p1)
	{
        _data.Clear();
        _data.Add((byte)command);		
        _data.Add((byte)p1);
	}


	public MidiMessage(int command, int p1, int p2) 
	{
        _data.Clear();

        _data.Add((byte)command);
        _data.Add((byte)p1);
        _data.Add((byte)p2);
	}

	/// <summary>
	/// Copies byte by byte, so the new message does not share its list with the source.
	/// </summary>
	public MidiMessage(MidiMessage message) 
	{
		_data.Clear();
        for (int i = 0; i < message._data.Count; i++)
        {
            _data.Add(message._data[i]);
        }
	}

    ~MidiMessage()
    {
        _data.Clear();
    }
	////////////////////////////
	//
	// MidiMessage::size -- The number of bytes in the Midi message.
	//

	public int size() 
	{
		return _data.Count;
	}

    /// <summary>
    /// Pads with zero bytes, or drops bytes from the end, until exactly cnt remain.
    /// </summary>
    public void resize(int cnt)
    {
        int size = _data.Count;
        if (size < cnt)
        {
            for (int i = size; i < cnt; i++)
            {
                _data.Add(0);
            }
        }
        else
        {
            while (_data.Count > cnt)
            {
                _data.RemoveAt(_data.Count - 1);
            }
        }
    }
	////////////////////////////
	//
	// MidiMessage::setSizeToCommand -- makes sure that the data buffer 
	//   is large enough to store the status byte and its data bytes.  If
	//   the data buffer is not large enough, it will pad some extra
	//   zero bytes onto the end of the data array.  Remember the values
	//   representing messages:
	//
	//      0x80  -- note off			      (2 data bytes)
	//      0x90  -- note on			      (2 data bytes)
	//      0xa0  -- aftertouch			      (2 data bytes)
	//      0xb0  -- continuous controller	      (2 data bytes)
	//      0xc0  -- patch change			      (1 data byte)
	//      0xd0  -- channel pressure		      (1 data byte)
	//      0xe0  -- pitch bend			      (2 data bytes)
	//

    public int setSizeToCommand()
    {
        // Pads a channel message with zero bytes up to its status byte plus data byte count, but
        // never trims it. Example: a lone 0x90 becomes 90 00 00, and 3 is returned. Empty and
        // system messages return 0 and are left unchanged.
        int total = _data.Count;
        if ( total < 1) 
            return 0;

        int command = getCommandNibble();
        if (command < 0)
        {
            return 0;
        }

        int desiredSize = 1;
        switch (command)
        {
            case 0x80: desiredSize = 2; break;
            case 0x90: desiredSize = 2; break;
            case 0xa0: desiredSize = 2; break;
            case 0xb0: desiredSize = 2; break;
            case 0xc0: desiredSize = 1; break;
            case 0xd0: desiredSize = 1; break;
            case 0xe0: desiredSize = 2; break;
            case 0xf0: default:
                return 0;
        }

        if (desiredSize + 1 > total)
        {
            for (int i = total; i < desiredSize + 1; i++)
            {
                _data.Add(0);
            }
        }

        return _data.Count;
    }
////////////////////////////
//
// MidiMessage::resizeToCommand -- see setSizeToCommand() above.
//

    public int resizeToCommand() 
    {
        return setSizeToCommand();
    }

////////////////////////////
//
// MidiMessage::getTempoMicro -- return the tempo in microseconds per quarter
//   note of the current message.  Return -1 if the message is not a tempo message.
//

    public int getTempoMicro()	
    {
        if (!isTempo())
             return -1;

         // The tempo is a 24-bit value in bytes 3 to 5, most significant first: 07 A1 20 gives
         // 500000 microseconds per quarter note.
         return (_data[3] << 16) + (_data[4] <<  8) + _data[5];
    }



////////////////////////////
//
// MidiMessage::getTempoMicroseconds -- alias for getTempoMicro().
//


    public int getTempoMicroseconds() 
    {
        return getTempoMicro();
    }
////////////////////////////
//
// MidiMessage::getTempoSeconds -- return the tempo in seconds per quarter
//   note of the current message.  Return -1.0 if the message is not a 
//   tempo message.
//


    public double getTempoSeconds()
    {
        int microseconds = getTempoMicroseconds();
        if (microseconds < 0)
         {
             return -1.0;
         }

        // 500000 microseconds gives 0.5 seconds per quarter note.
        return microseconds / 1000000.0;
    }

    public double getTempoBPM()
    {
        int microseconds = getTempoMicroseconds();
        if (microseconds < 0)
            return -1.0;

        // Beats per minute: 60000000 / 500000 = 120.
        return 60000000.0 / microseconds;
    }

    public double getTempoTPS(int tpq)
    {
        int microseconds = getTempoMicroseconds();
        if (microseconds < 0) 
            return -1.0;

        // Ticks per second: with tpq 480 and 500000 microseconds, 480 * 1000000 / 500000 = 960.
        return (tpq * 1000000.0) / microseconds;
    }

    public double getTempoSPT(int tpq)
    {
        int microseconds = getTempoMicroseconds();
        if (microseconds < 0)
            return -1.0;

        // Seconds per tick, the inverse: 0.5 / 480 is about 0.00104 for the same values.
        return (microseconds / 1000000.0) / tpq;
    }

////////////////////////////
//
// MidiMessage::isMeta -- Returns true if the command byte is 0xff.
//

    public bool isMeta()
    {
        if (_data.Count == 0)
            return false;

        if (_data[0] != 0xff)
         {
             // not a meta message at all
             return false;
         }

         // A meta message needs at least status, type and length bytes.
         if (_data.Count < 3)  
         {
            return false;
         }

         return true;
    }

////////////////////////////
//
// MidiMessage::isMetaMessage -- alias for the isMeta() function.
//


    public bool isMetaMessage()
    {
        return isMeta();
    }


////////////////////////////
//
// MidiMessage::isNoteOff -- Tests for either
//    (1) 0x80 NoteI : velocity : p1 : p2
//    (2) 0x90 NoteOn : velocity=0 : p1 : p2
// Both messages are logically equivalent as a key up message,
// but the polite way is message 1.
//



    public bool isNoteOff() 
    {
        // Only three-byte messages qualify. A note-on with velocity 0 also counts as a note-off,
        // so linkNotePairs pairs it like a 0x80 message.
        if (_data.Count != 3)
        {
            return false;
        }

        if ((_data[0] & 0xf0) == 0x80) 
        {
            return true;
        }

        if ((_data[0] & 0xf0) == 0x90 && _data[2] == 0) 
        {
            return true;
        }

        return false;
    }


////////////////////////////
//
// MidiMessage::isNoteOn -- Returns true if the message represents
//   a key-depressed state.  Tests for:
//   0x90 NoteOn : velocity>0  : p1 : p2
//

    public bool isNoteOn() 
    {
        if (_data.Count != 3) 
        {
            return false;
        }

        if ((_data[0] & 0xf0) != 0x90) 
        {
            return false;
        }

        // A velocity of 0 makes the message a note-off instead, so isNoteOn and isNoteOff never
        // both hold.
        if (_data[2] == 0)
        {
            return false;
        }

        return true;
    }

    public bool isNote() 
    {
        return isNoteOn() || isNoteOff();
    }

    public bool isAftertouch() 
    {
        if (_data.Count != 3) {
            return false;
        }

        if ((_data[0] & 0xf0) != 0xa0) {
            return false;
        }

        return true;
    }


    public bool isController() 
    {
        if (_data.Count != 3) 
        {
            return false;
        }

        if ((_data[0] & 0xf0) != 0xb0) 
        {
            return false;
        }

        return true;
    }

    public bool isTimbre() 
    {
        // A program change must be exactly two bytes, status plus one data byte; isPressure
        // applies the same rule to 0xD0.
        if (_data.Count != 2) 
        {
            return false;
        }

        if ((_data[0] & 0xf0) != 0xc0) 
        {
            return false;
        }

        return true;
    }

    public bool isPatchChange()
    {
        return isTimbre();
    }
////////////////////////////
//
// MidiMessage::isPressure -- 0xd0 Not seen much in MIDI files.
//

    public bool isPressure()
    {
        if (_data.Count != 2)
        {
            return false;
        }

        if ((_data[0] & 0xf0) != 0xd0)
        {
            return false;
        }

        return true;
    }

////////////////////////////
//
// MidiMessage::isPitchbend --  Tests: 0xe0 LSB MSB
//

    public bool isPitchbend() {
            
        if (_data.Count != 3)
         {
             return false;
         }

         if ((_data[0] & 0xf0) != 0xe0)
         {
             return false;
         }

         return true;
    }

////////////////////////////
//
// MidiMessage::getMetaType -- return the meta-message type, or -1
//     if the message is not a meta message.


    public int getMetaType() 
    {
        if (!isMetaMessage()) 
        {
            return -1;
        }

        // The second byte is the meta type, such as the 0x51 that isTempo tests and the 0x2F that
        // isEndOfTrack tests.
        return _data[1];
    }

////////////////////////////
//
// MidiMessage::isTempo --  return true if the message is a tempo meta-message.
//

    public bool isTempo()
    {
        if (!isMetaMessage())
        {
            return false;
        }

        // Requires exactly FF 51 03 plus three tempo bytes, so getTempoMicro's reads of bytes 3 to
        // 5 always exist.
        if (_data.Count != 6) 
        {
            return false;
        }

        if (_data[1] != 0x51) 
        {
            return false;
        }

        return true;
    }



////////////////////////////
//
// MidiMessage::isEndOfTrack -- return true if a meta-message that ends a track
//

    public bool isEndOfTrack()
    {
        return (getMetaType() == 0x2f) ? true : false;
    }

////////////////////////////
//
// MidiMessage::getP1 -- Return the first data-type byte of a message.
//     For a note-on message, this is the key number (0 - 127).
//

    public int getP1()
    {
        // Returns -1 rather than throwing when the byte is absent; getP2 does the same for the
        // third byte.
        return (_data.Count < 2) ? -1 : _data[1];
    }

////////////////////////////
//
// MidiMessage::getP2 -- Return the second data-type byte of a message.
//     For a note-on message, this is the note velocity (0 - 127).
//

    public int getP2()
    {
        return (_data.Count < 3) ? -1 : _data[2];
    }


////////////////////////////
//
// MidiMessage::getKeyNumber -- Return the second data byte as a 8-bit value.
//
//

    public int getKeyNumber()
    {
        // Only notes and aftertouch carry a key number; every other message gives -1.
        if (isNote() || isAftertouch()) 
        {
           int   tempval = getP1();
            if (tempval < 0)
            {
                return tempval;    // invalid value
            }
            else
            {
                return tempval & 0xff;
             }
         }
         else 
         {    // no pitch for this event
            return -1;
         }
    }

    public byte GetAt(int index)
    {
        return _data[index];
    }

    public int getVelocity()
    {
        if (isNote()) 
        {
           int   tempval = getP2();
            if (tempval < 0) {
                return tempval;      // an invalid value
            } else {
                return tempval & 0xff;
             }
          } 
          else 
          {        // no velocity for this event
            return -1;
          }
    }

	////////////////////////////
	//
	// setP1
	//

    public void setP1(int value)
    {
        // Zero bytes are added until index 1 exists, so a lone status byte grows to two bytes.
        while (_data.Count < 2)
        {
            _data.Add(0);
        }
        _data[1] = (byte)value;
    }
	////////////////////////////
	//
	// setP2
	//

    public void setP2(int value)
    {
        while (_data.Count < 3)
        {
            _data.Add(0);
        }

        _data[2] = (byte)value;
    }

////////////////////////////
//
// MidiMessage::setKeyNumber -- Sets the pitch of a note event if it
//   is a note event.
//

    public void setKeyNumber(int value)
    {
         // Does nothing for other message types; the value is cut to its low 8 bits.
         if (isNote() || isAftertouch()) 
         {
            setP1(value & 0xff);
         } 
    }

////////////////////////////
//
// MidiMessage::setVelocity -- Sets the velocity of the note event if
//   it is a note event.
//


    public void setVelocity(int value) 
    {
         if (isNote()) 
         {
            setP2(value & 0xff);
         }
    }

////////////////////////////
//
// MidiMessage::getCommandNibble -- Return the first nibble of the first byte of
//   the message.  Returns an unshifted value.
//

    public int getCommandNibble() 
    {
        if (_data.Count < 1) 
        {
            return -1;
        }

        return _data[0] & 0xf0;
    }

////////////////////////////
//
// MidiMessage::getCommandByte -- return the first byte of the data array,
//    or -1 if the data array is empty.
//

    public int getCommandByte()
    {
        if (_data.Count < 1)
        {
            return -1;
        }

        return _data[0];
    }

////////////////////////////
//
// MidiMessage::getChannelNibble -- Return the last nibble of the first byte of
//   the message.  Returns an unshifted value.
//

    public int getChannelNibble() 
    {
        if (_data.Count < 1)
        {
            return -1;
        }

        return _data[0] & 0x0f;
    }


    public int getChannel()
    {
        return getChannelNibble();
    }

    public void setCommandByte(int value) 
    {
        // An empty message gains the byte; otherwise the status byte is replaced and the data
        // bytes are kept.
        if (_data.Count < 1) 
        {
            _data.Add((byte)value);
        } 
        else 
        {
            _data[0] = (byte)value;
        }
    }

    public void setCommand(int value)
    {
        setCommandByte(value);
    }

    public void setCommand(int value, int p1) 
    {
        // Replaces the whole message, dropping any bytes beyond the new ones.
        _data.Clear();
        _data.Add((byte)value);
        _data.Add((byte)p1);
    }

    public void setCommand(int value, int p1, int p2)
    {
        _data.Clear();
        _data.Add((byte)value);
        _data.Add((byte)p1);
        _data.Add((byte)p2);
    }

////////////////////////////
//
// MidiMessage::setCommandNibble -- Sets the command value of the event.
//    The parameter "value" may either be a command nibble or a complete
//    command byte.  Nibble values are 0x80, 0x90, 0xa0, 0xb0, 0xc0, 0xd0, 0xe0,
//    or 0xf0.
//

    public void setCommandNibble(int value)
    {
        if (_data.Count < 1) 
        {
            _data.Add(0);
        }

        if (value <= 0x0f) // A channel nibble has been accidentally given,
                                  // so shift it to the command nibble.
         {
            // The channel nibble is kept: status 0x83 with value 9 or with value 0x90 gives 0x93.
            _data[0] = (byte)((_data[0] & 0x0f) | (byte)((value<< 4) & 0xf0));
         } 
         else 
         {
            _data[0] = (byte)((_data[0] & 0x0f) | (byte)(value & 0xf0));
         }
    }

////////////////////////////
//
// MidiMessage::setChannelNibble -- sets the channel nibble (lower nibble in
//    of the status byte).
//

    public void setChannelNibble(int value)
    {
        if (_data.Count < 1) 
         {
            _data.Add(0);
         }

        // The command nibble is kept and only the low four bits of value are used: 0x93 with value
        // 5 gives 0x95.
        _data[0] = (byte)((_data[0] & 0xf0) | (byte)(value&0x0f));
    }

    public void setChannel(int value)
    {
        setChannelNibble(value);

    }

    public void setParameters(int p1)
    {
        while (_data.Count < 2) 
        {
            _data.Add(0);
        }

        _data[1] = (byte)p1;
    }

    public void setParameters(int p1, int p2)
    {
        // Like setP1 and setP2, pads with zeros first so that both indexes exist.
        while (_data.Count < 3)
        {
            _data.Add(0);
        }

        _data[1] = (byte)p1;
        _data[2] = (byte)p2;
    }

    public void setMessage(List<byte> message)
    {
        // Copies the bytes, so later changes to the source list, such as the buffer that read
        // reuses, do not reach this message.
        _data.Clear();
        for (int i = 0; i < message.Count; i++)
        {
            _data.Add(message[i]);
        }
    }

    public void setMessage(MidiMessage message)
    {
        _data.Clear();
        for (int i = 0; i < message._data.Count; i++)
        {
            _data.Add(message._data[i]);
        }
    }

    public void setMetaTempo(double tempo)
    {
        // Converts beats per minute to microseconds per quarter note, rounded: 120 gives 500000,
        // stored as FF 51 03 07 A1 20.
        int microseconds = (int)(60.0 * 1000000 / tempo + 0.5);
        _data.Clear();
        _data.Add(0xff);
        _data.Add(0x51);
        _data.Add(0x03);
        _data.Add((byte)((microseconds >> 16) & 0xff) );
        _data.Add((byte)((microseconds >> 8) & 0xff));
        _data.Add((byte)(microseconds & 0xff));
    }

////////////////////////////
//
// MidiMessage::setTempo -- Alias for setMetaTempo function.
//

    public void setTempo(double tempo)
    {
        setMetaTempo(tempo);
    }


////////////////////////////
//
// MidiMessage::makeNoteOn -- Create a note-on message with the given parameters.
//

    public void makeNoteOn(int key, int velocity, int channel)
    {
        _data.Clear();
        // The channel is masked to 4 bits, and the key and velocity to 7 bits: makeNoteOn(60, 100,
        // 1) gives 91 3C 64. A velocity of 0 makes a message that isNoteOff reports as a note-off.
        _data.Add((byte)(0x90 | (0xf & channel)));
        _data.Add((byte)(key  &  0x7f));
        _data.Add((byte)(velocity & 0x7f));
    }
////////////////////////////
//
// MidiMessage::makeNoteOff -- Create a note-OFF message with the given parameters.
//

    public void makeNoteOff(int key, int velocity, int channel) 
    {
        _data.Clear();
        _data.Add((byte)(0x80 | (0xf & channel)));
        _data.Add((byte)(key  &  0x7f));
        _data.Add((byte)(velocity & 0x7f));
    }



////////////////////////////
//
// MidiMessage::makeNoteOff -- change a note-on message note to a equivalent note-off message.
//   but with note-on velocity=0 message instead.
//

    public void makeNoteOff()
    {
        // A note-on keeps its channel and key and gets velocity 0, which isNoteOff treats as a
        // note-off. Any other message is replaced by 90 00 00, key 0 on channel 0.
        if (!isNoteOn()) 
        {
            _data.Clear();
            _data.Add(0x90);
            _data.Add(0);
            _data.Add(0);
        }
        else
        {
            _data[2] = 0;
        }
    }
}
