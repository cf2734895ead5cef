// Stand-in for the iPhoneSpeaker device plug-in (see README): routes sound to the speaker on a phone; here it does nothing.
public static class iPhoneSpeaker
{
    public static void ForceToSpeaker() { }
}
