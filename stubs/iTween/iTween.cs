// Stand-in for iTween (global class iTween: Hash, MoveBy, ScaleBy, EaseType, LoopType): each call adds an iTween component to the
// target that runs the tween over frames. Keys (any case): amount, time, delay, easetype, looptype, space.
using System;
using System.Collections;
using UnityEngine;

/// <summary>
/// Only two ease types and three loop types exist, and hash keys other than the six listed are
/// ignored without error, whereas iTween reads many more (such as x, y, z or oncomplete). A tween
/// waits for delay seconds, then runs for time seconds, then removes its own component, unless it
/// loops.
/// </summary>
public class iTween : MonoBehaviour
{
    public enum EaseType
    {
        linear,
        easeInBack
    }

    public enum LoopType
    {
        none,
        loop,
        pingPong
    }

    Vector3 m_amount;
    bool m_scale;
    Space m_space = Space.Self;
    float m_time = 1f;
    float m_delay;
    EaseType m_ease = EaseType.linear;
    LoopType m_loop = LoopType.none;
    float m_elapsed;
    Vector3 m_start;
    Vector3 m_applied;
    bool m_running;

    public static Hashtable Hash(params object[] args)
    {
        Hashtable table = new Hashtable(args.Length / 2);
        for (int i = 0; i + 1 < args.Length; i += 2)
        {
            table[args[i]] = args[i + 1];
        }
        return table;
    }

    // Moves by amount (in the object's own axes by default, or world axes with space = Space.World).
    public static void MoveBy(GameObject target, Hashtable args)
    {
        Launch(target, args, false);
    }

    // Multiplies the local scale by amount.
    public static void ScaleBy(GameObject target, Hashtable args)
    {
        Launch(target, args, true);
    }

    static void Launch(GameObject target, Hashtable args, bool scale)
    {
        iTween tween = target.AddComponent<iTween>();
        tween.m_scale = scale;
        foreach (DictionaryEntry entry in args)
        {
            object v = entry.Value;
            switch (entry.Key.ToString().ToLowerInvariant())
            {
                case "amount": tween.m_amount = (Vector3)v; break;
                case "time": tween.m_time = Convert.ToSingle(v); break;
                case "delay": tween.m_delay = Convert.ToSingle(v); break;
                case "space": tween.m_space = (Space)v; break;
                case "easetype": tween.m_ease = v is EaseType e ? e : (EaseType)Enum.Parse(typeof(EaseType), v.ToString(), true); break;
                case "looptype": tween.m_loop = v is LoopType l ? l : (LoopType)Enum.Parse(typeof(LoopType), v.ToString(), true); break;
            }
        }
    }

    void Update()
    {
        m_elapsed += Time.deltaTime;
        if (m_elapsed < m_delay)
        {
            return;
        }
        if (!m_running)
        {
            m_running = true;
            m_start = transform.localScale;
        }
        float t = m_time > 0f ? (m_elapsed - m_delay) / m_time : 1f;
        bool done = false;
        switch (m_loop)
        {
            case LoopType.loop:
                t %= 1f;
                break;
            case LoopType.pingPong:
                t %= 2f;
                t = t > 1f ? 2f - t : t;
                break;
            default:
                done = t >= 1f;
                t = Math.Min(t, 1f);
                break;
        }
        float e = m_ease == EaseType.easeInBack ? t * t * (2.70158f * t - 1.70158f) : t;
        if (m_scale)
        {
            transform.localScale = m_start + Vector3.Scale(m_start, m_amount - Vector3.one) * e;
        }
        else
        {
            Vector3 to = m_amount * e;
            Vector3 delta = to - m_applied;
            m_applied = to;
            transform.position = transform.position + (m_space == Space.World ? delta : transform.rotation * delta);
        }
        if (done)
        {
            Destroy(this);
        }
    }
}
