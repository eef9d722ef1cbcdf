/*
 * On Start, runs one coroutine that decides which popups to show, in sequence. With no main
 * mission in progress it shows the new main mission popup. Otherwise, if items were just
 * collected, it shows mission progress and possibly the ShowFindMivilinPopup.
 */
using UnityEngine;
using System.Collections;

public partial class CollectionStarter : MonoBehaviour
{
    public void Start()
    {
        StartCoroutine(CollectionStartRoutine());
    }

    IEnumerator CollectionStartRoutine()
    {
        bool hasOneStartedDone = GetMainMissionIsInProgress();

        if (hasOneStartedDone)
        {
            bool collectedItems = GetItemsWereJustCollected();
            if (collectedItems)
            {
                yield return StartCoroutine(ShowItemMissionProgress());
                // Evaluated only after ShowItemMissionProgress has finished, because yielding a
                // started coroutine suspends this routine until the nested one completes.
                bool foundChapterItem = GetAllItemsWereJustCollected();
                if (foundChapterItem)
                {
                    // Start a new chapter
                    yield return StartCoroutine(ShowFindMivilinPopup());
                }
            }
        }
        else
        {
            // Start the very first main mission
            yield return StartCoroutine(ShowNewMainMissionPopup());
        }
    }
}
