/*
 * An empty component that needs a LevelEditor on the same object.
 */
namespace QuameVio.Lannodex
{
    using QuameVio.BubbleShooter.LevelEditor;
    using UnityEngine;

    [RequireComponent(typeof(QuameVio.BubbleShooter.LevelEditor.LevelEditor))]
    public class SetMaxiumDebugLevel : MonoBehaviour
    {
    }
}
