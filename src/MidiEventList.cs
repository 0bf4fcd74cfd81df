/*
 * Holds one track's MidiEvents in order and pairs note-ons with note-offs. Events added through
 * append, push or push_back are stored as copies, so a caller may reuse one event object between
 * calls. push_back_no_copy stores the caller's object itself, which lets several lists share
 * events. linkNotePairs pairs events by list position, so its result depends on the list already
 * being in tick order.
 */
using UnityEngine;
using System.Collections.Generic;

public class MidiEventList 
{
    public List<MidiEvent> _list = new List<MidiEvent>();

    /// <summary>
    /// Shared empty event that back hands out when the list has no events.
    /// </summary>
    MidiEvent nullEvent = new MidiEvent();
    public MidiEventList() 
    {
        reserve(1000);
    }

	~MidiEventList() 
    {
        clear();
	}

	public MidiEvent GetAt(int index)
	{
		return _list[index];
	}

	////////////////////////////
	//
	// back -- returns the last event in the vector.  It can
	//	be used to append MidiMessages to the track.
	//
	public MidiEvent back() 
    {
		if (_list.Count > 0)
		{
            return _list[_list.Count - 1];
        }

		return nullEvent;
	}
	////////////////////////////
	//
	// getEvent -- return a reference to a MidiEvent in the
	//   MidiFileTrackXX object.
	//
	public MidiEvent getEvent(int index) 
    {
		return  _list[index];
	}


	////////////////////////////
	//
	// clear -- erases all events from the list.
	//
	public void clear() 
    {
        _list.Clear();
	}

    public void reserve(int rsize)
    {
    }

	////////////////////////////
	//
	// getSize -- return the total number of MidiEvents in the file.
	//
	public int getSize() 
    {
        return _list.Count;
	}
	public int size() 
    {
        return getSize();
	}



	////////////////////////////
	//
	// append -- puts a copy of the event at the end of the list.
	//   It is assumed that the event message has something in it.
	//

	public int append(MidiEvent evt) 
    {
        // Adds a new MidiEvent copied from evt and returns its index, which equals the count
        // before the call.
        MidiEvent copy = new MidiEvent(evt);
        _list.Add(copy);
        return _list.Count - 1;
	}
	public int push(MidiEvent evt)
    {
        return append(evt);
	}


	public int push_back(MidiEvent evt)
    {
        return append(evt);
	}

////////////////////////////
//
// linkNotePairs -- Scan for note-ons which match with a note-off.
//   When matching pairs are found, then they are linked together
//   so that they are aware of each other.  A note-on event that
//   is not linked with a note-off event will not sound when it
//   is played, and a note-off event that is not linked by a note
//   off event will also not sound.  Also, when one of the two
//   paired events is altered, the other will also be altered.
//  

    public int linkNotePairs()
    {
          // 16 channels, 128 pitches
        List<List<List<MidiEvent>>> pending = new List<List<List<MidiEvent>>>();
        // Builds one stack of waiting note-ons for each of 16 channels and 128 key numbers,
        // indexed as pending[channel][key].
        for (int i = 0; i < 16; i++)
        {
            pending.Add(new List<List<MidiEvent>>());
            for (int j = 0; j < 128; j++)
            {
                pending[i].Add(new List<MidiEvent>());
            }
        }

        int linkCount = 0;
        int pitch;
        int chan;
        MidiEvent mev1;
        MidiEvent mev2;

        // Every event is unlinked before it is examined, so old pairings never survive a rescan.
        // Note-offs with nothing waiting, and note-ons still waiting at the end, stay unlinked.
        for (int i = 0; i < getSize() ; i++) 
        {
            mev1 = getEvent(i);
            mev1.unlinkEvent();
            if (mev1.isNoteOn()) 
            {
                pitch = mev1.getKeyNumber();
                chan = mev1.getChannel();
                pending[chan][pitch].Add(mev1);
            } 
            else if (mev1.isNoteOff()) 
            {
                pitch = mev1.getKeyNumber();
                chan = mev1.getChannel();
                if (pending[chan][pitch].Count > 0) 
                {
                    // The most recent waiting note-on with the same channel and key is taken
                    // first. Example: note-ons on key 60 at ticks 0 and 10, then note-offs at 20
                    // and 30, link 10 with 20 and 0 with 30.
                    mev2 = pending[chan][pitch][pending[chan][pitch].Count - 1];
                    pending[chan][pitch].RemoveAt(pending[chan][pitch].Count - 1);
                    mev2.linkEvent(mev1);
                    linkCount++;
                }
            }
        }

        return linkCount;
    }


    ////////////////////////////
//
// clearLinks -- erase MidiEvent links of note on/off pairs.
//

    public void clearLinks() 
    {
        int i;
        for (i=0; i<getSize();i++) 
        {
            getEvent(i).unlinkEvent();
        }
    }


////////////////////////////
//
// detach -- the memory which events in the track is not
//   deallocated after this funtion is called.  This
//   function is really only used internally by the Lisp
//   interface so that Lisp and the MIDI toolkit can share
//   MIDI events without wasting memory.
//

    public void detach() 
    {
        _list.Clear();
    }

    /// <summary>
    /// Stores evt itself rather than a copy, so a later change made through either list or through
    /// the caller's reference shows in both. joinTracks relies on this to move events without
    /// copying them.
    /// </summary>
    public int push_back_no_copy(MidiEvent evt)
    {
        _list.Add(evt);
        return _list.Count - 1;
    }
}
