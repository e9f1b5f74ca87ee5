/*
 * Numbered audio lines, from the microphone to an MP3 player.
 */
namespace PelteMex.AseAtom
{
    public enum ActionAudioLine
    {
        Microphone = 0,
        MainVolume = 1,
        BluetoothMicrophone = 2,
        BluetoothHeadphone = 3,
        Mp3Player = 4
    }
}
