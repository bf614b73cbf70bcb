// Stand-in for the video plug-in's MediaPlayerCtrl, written from its callers. Nothing is decoded:
// Load reads the clip's length from the MP4's own header (its mvhd box), and playing moves a clock
// on by Time.deltaTime until that length, where it loops or ends and calls OnEnd.
using System;
using System.IO;
using System.Linq;
using System.Text;
using UnityEngine;

public class MediaPlayerCtrl : MonoBehaviour
{
    public enum MEDIAPLAYER_STATE { NOT_READY, READY, PLAYING, PAUSED, STOPPED, END, ERROR }

    public delegate void VideoEnd();

    public string m_strFileName;
    public bool m_bAutoPlay = true;
    public bool m_bLoop = false;
    public bool flip = false;
    public VideoEnd OnEnd;

    MEDIAPLAYER_STATE state = MEDIAPLAYER_STATE.NOT_READY;
    int duration;
    float position;

    // a file:// path, or one relative to the streaming-assets folder
    public void Load(string path)
    {
        m_strFileName = path;
        string file = path.StartsWith("file://") ? path.Substring("file://".Length) : Path.Combine(Application.streamingAssetsPath, path);
        try
        {
            using (var stream = File.OpenRead(file))
                duration = ReadDuration(stream, stream.Length);
            state = MEDIAPLAYER_STATE.READY;
            position = 0f;
        }
        catch (Exception e)
        {
            state = MEDIAPLAYER_STATE.ERROR;
            Debug.Log("MediaPlayerCtrl: cannot play " + file + ": " + e.Message);
            return;
        }
        if (m_bAutoPlay)
            Play();
    }

    // the movie header's duration in ms, looked for in the boxes from here to end, and inside moov
    static int ReadDuration(Stream stream, long end)
    {
        var reader = new BinaryReader(stream);
        while (stream.Position + 8 <= end)
        {
            long start = stream.Position;
            long size = BigEndian(reader.ReadBytes(4));
            string type = Encoding.ASCII.GetString(reader.ReadBytes(4));
            if (size == 1)
                size = BigEndian(reader.ReadBytes(8));
            else if (size == 0)
                size = end - start;
            if (type == "moov")
                return ReadDuration(stream, start + size);
            if (type == "mvhd")
            {
                bool longTimes = reader.ReadByte() == 1;
                reader.ReadBytes(3 + (longTimes ? 16 : 8)); // flags, creation and modification times
                long timescale = BigEndian(reader.ReadBytes(4));
                long length = BigEndian(reader.ReadBytes(longTimes ? 8 : 4));
                return (int)(length * 1000 / timescale);
            }
            stream.Position = start + size;
        }
        throw new InvalidDataException("no mvhd box");
    }

    static long BigEndian(byte[] bytes) => bytes.Aggregate(0L, (value, b) => value << 8 | b);

    public void UnLoad()
    {
        state = MEDIAPLAYER_STATE.NOT_READY;
        position = 0f;
    }

    public void Play()
    {
        if (state != MEDIAPLAYER_STATE.NOT_READY && state != MEDIAPLAYER_STATE.ERROR)
            state = MEDIAPLAYER_STATE.PLAYING;
    }

    public void Pause()
    {
        if (state == MEDIAPLAYER_STATE.PLAYING)
            state = MEDIAPLAYER_STATE.PAUSED;
    }

    public void Stop()
    {
        if (state != MEDIAPLAYER_STATE.NOT_READY && state != MEDIAPLAYER_STATE.ERROR)
        {
            state = MEDIAPLAYER_STATE.STOPPED;
            position = 0f;
        }
    }

    public void SeekTo(int ms)
    {
        position = ms / 1000f;
    }

    public int GetDuration() => duration;

    public MEDIAPLAYER_STATE GetCurrentState() => state;

    public void Update()
    {
        if (state != MEDIAPLAYER_STATE.PLAYING)
            return;
        position += Time.deltaTime;
        if (position * 1000f < duration)
            return;
        if (m_bLoop)
        {
            position = 0f;
            return;
        }
        state = MEDIAPLAYER_STATE.END;
        OnEnd?.Invoke();
    }
}
