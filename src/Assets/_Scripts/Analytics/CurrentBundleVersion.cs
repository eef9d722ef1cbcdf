// The app's bundle version, reported to analytics and support.
using UnityEngine;

namespace Sony
{
    public static class CurrentBundleVersion
    {
        public static string version
        {
            get { return Application.version; }
        }
    }
}
