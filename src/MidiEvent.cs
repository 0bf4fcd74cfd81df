/*
 * Extends a raw MIDI message with its absolute tick, its owning track and its time in seconds,
 * plus an optional two-way link to a partner event. Links are always made in pairs. Linking one
 * event to another first breaks any link either one already has, then points each at the other.
 * Duration queries can therefore read the partner's tick or seconds from either end.
 */
using UnityEngine;
using System.Collections.Generic;

public class TTimeSoundInfoList : List<STimeSoundInfo>
{
}
public class MidiEvent : MidiMessage
{

    public int tick;
    public int track;
    public double seconds;
    private bool bUseLink;
    private MidiEvent eventlink;
    public MidiEvent()
    {
        clearVariables();
    }
    public MidiEvent(int command)
        : base(command)
    {
        clearVariables();
    }
    public MidiEvent(int command,int p1)
        : base(command,p1)
    {
        clearVariables();
    }
    public MidiEvent(int command, int p1, int p2)
        : base(command, p1,p2)
    {
        clearVariables();
    }
    /// <summary>
    /// Copies tick, track and message bytes only. seconds stays zero and the copy starts unlinked,
    /// because the base constructor leaves the link fields at their defaults.
    /// </summary>
    public MidiEvent(MidiEvent mfevent) 
    {
        tick = mfevent.tick;
        track = mfevent.track;
        resize(mfevent.size());
        for (int i = 0; i < size(); i++)
        {
            _data[i] = mfevent._data[i];
        }
    }
    //
    ////////////////////////////
    //
    // MidiEvent::clearVariables -- Fill in non-MidiMessage variables
    //     with zeroes.
    //

    public void clearVariables()
    {
        tick = 0;
        track = 0;
        seconds = 0.0;
        bUseLink = false;
    }




    //
    // Link/Synchronization functions --
    //


    public void unlinkEvent()
    {
        if (!bUseLink)
        {
            return;
        }

        bUseLink = false;
        eventlink.bUseLink = false;

    }

    /// <summary>
    /// Breaking existing links on both sides first keeps links symmetric, so a former partner of
    /// either event is no longer marked as linked.
    /// </summary>
    public void linkEvent(MidiEvent mev)
    {
        if (mev.bUseLink)
        {
            mev.unlinkEvent();
        }
        if (bUseLink)
        {
            unlinkEvent();
        }

        bUseLink = true;
        eventlink = mev;

        mev.bUseLink = true;
        mev.eventlink = this;
    }

    public MidiEvent getLinkedEvent()
    {
        return eventlink;
    }

    public bool isLinked()
    {
        return bUseLink;
    }

    /// <summary>
    /// Returns the absolute tick distance to the partner, so it gives the same answer from either
    /// end. Example: a note-on at tick 100 linked to a note-off at 160 gives 60, and so does the
    /// note-off.
    /// </summary>
    public int getTickDuration() {
        if (!isLinked()) {
            return 0;
        }

        MidiEvent nextevent = getLinkedEvent();
        int nexttime = nextevent.tick;
        if (nexttime > tick) {
            return nexttime - tick;       
        }

        return tick - nexttime;
    }

    public double getDurationInSeconds() {
        if (!isLinked()) 
        {
            return (0.0);
        }

        MidiEvent nextevent = getLinkedEvent();
        double nexttime = nextevent.seconds;
        if (nexttime > seconds) 
        {
            return nexttime - seconds;
        }

        return seconds - nexttime;
    }
}
