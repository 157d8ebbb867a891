using UnityEngine;

public class AudioChannelScript : MonoBehaviour
{
    public enum enumType { ONCE };
    public enumType type;

    public void Play()
    {
        GetComponent<AudioSource>().Play();
    }
}
