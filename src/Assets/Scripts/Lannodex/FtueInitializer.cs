/*
 * Applies an Ftue record's text keys, placement prefabs and images to named slots on a popup, and
 * restores those slots when the component is disabled. AssignReferences converts the serialized
 * name/slot lists into dictionaries once; Awake and Initialize both call it, so Initialize also
 * works before Awake has run. Initialize sends each tuple through the generic Init, which finds
 * the target slot and passes it with the data string to InitText, InitPlacement or InitImage.
 * OnDisable resets text ids to "MISSING", destroys spawned children, restores default sprites and
 * hides the scrim.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using QuameVio.Frameworks.Localization;

namespace QuameVio.Lannodex
{
    public class FtueInitializer : MonoBehaviour
    {
        [Serializable]
        public class FITextElement
        {
            public string name;

            public UITextLocalizer localizer;
        }

        [Serializable]
        public class FIPlacement
        {
            public string name;

            public RectTransform transform;
        }

        [Serializable]
        public class FIImage
        {
            public string name;

            public Image image;

            public Sprite defaultImage;
        }

        [SerializeField]
        private List<FITextElement> m_textList;

        [SerializeField]
        private List<FIPlacement> m_placementList;

        [SerializeField]
        private List<FIImage> m_imageList;

        [SerializeField]
        private Image m_scrim;

        private Dictionary<string, UITextLocalizer> m_texts;

        private Dictionary<string, RectTransform> m_placements;

        private Dictionary<string, Image> m_images;

        private Dictionary<string, Sprite> m_imageDefaults;

        /// <summary>
        /// Guards AssignReferences so the dictionaries are built once; a second build would throw
        /// on the repeated Add calls.
        /// </summary>
        private bool m_referencesAssigned;

        private void Awake()
        {
            AssignReferences();
        }

        private void AssignReferences()
        {
            if (m_referencesAssigned)
            {
                return;
            }
            m_referencesAssigned = true;
            m_texts = new Dictionary<string, UITextLocalizer>(m_textList.Count);
            m_placements = new Dictionary<string, RectTransform>(m_placementList.Count);
            m_images = new Dictionary<string, Image>(m_imageList.Count);
            m_imageDefaults = new Dictionary<string, Sprite>(m_imageList.Count);
            foreach (FITextElement text in m_textList)
            {
                // Dictionary.Add throws on a repeated key, so names must be unique within each
                // serialized list.
                m_texts.Add(text.name, text.localizer);
            }
            foreach (FIPlacement placement in m_placementList)
            {
                m_placements.Add(placement.name, placement.transform);
            }
            foreach (FIImage image in m_imageList)
            {
                m_images.Add(image.name, image.image);
                // m_images and m_imageDefaults get identical keys, which lets ResetImages index
                // the defaults without a lookup check.
                m_imageDefaults.Add(image.name, image.defaultImage);
            }
            // Puts every slot in its reset state at startup: texts "MISSING", default sprites,
            // scrim hidden.
            ResetTexts();
            ResetImages();
            m_scrim.gameObject.SetActive(value: false);
        }

        private void OnDisable()
        {
            ResetTexts();
            DestroyPlacementObjects();
            ResetImages();
            m_scrim.gameObject.SetActive(value: false);
        }

        public void Initialize(Ftue data)
        {
            // Runs before the null check, so the tables exist even when no data is given.
            AssignReferences();
            if (data == null)
            {
                return;
            }
            Ftue.FtueTuple[] textKeys = data.textKeys;
            foreach (Ftue.FtueTuple pair in textKeys)
            {
                // A missing target only logs an error; the remaining tuples are still applied.
                Init(pair, m_texts, InitText);
            }
            Ftue.FtueTuple[] placements = data.placements;
            foreach (Ftue.FtueTuple pair2 in placements)
            {
                Init(pair2, m_placements, InitPlacement);
            }
            Ftue.FtueTuple[] images = data.images;
            foreach (Ftue.FtueTuple pair3 in images)
            {
                Init(pair3, m_images, InitImage);
            }
            // The scrim is only switched on here; hiding happens in AssignReferences and
            // OnDisable.
            if (data.showScrim)
            {
                m_scrim.gameObject.SetActive(value: true);
            }
        }

        private void Init<T>(Ftue.FtueTuple pair, Dictionary<string, T> dictionary, Action<T, string> handler)
        {
            if (dictionary.TryGetValue(pair.target, out var item))
            {
                handler(item, pair.data);
            }
            else
            {
                LogIt.Error("FtueInitializer", "Cannot find target: " + pair.target);
            }
        }

        private void InitText(UITextLocalizer localizer, string id)
        {
            localizer.id = id;
        }

        private void InitPlacement(RectTransform rTransform, string data)
        {
            // Loads by path relative to a Resources folder; Unity returns null when nothing
            // matches.
            GameObject gameObject = Resources.Load<GameObject>(data);
            if (gameObject == null)
            {
                LogIt.Error("FtueInitializer", "Cannot load \"" + data + "\" from resources.");
                return;
            }
            GameObject obj = UnityEngine.Object.Instantiate(gameObject);
            // After parenting, position and scale are reset so the prefab sits at the slot's
            // origin at unit scale; rotation is left as instantiated.
            obj.transform.SetParent(rTransform);
            obj.transform.localPosition = Vector3.zero;
            obj.transform.localScale = new Vector3(1f, 1f, 1f);
        }

        private void InitImage(Image image, string data)
        {
            Sprite sprite = Resources.Load<Sprite>(data);
            if (sprite == null)
            {
                LogIt.Error("FtueInitializer", "Cannot load \"" + data + "\" from resources.");
                return;
            }
            image.sprite = sprite;
        }

        private void ResetTexts()
        {
            if (m_texts != null)
            {
                foreach (KeyValuePair<string, UITextLocalizer> text in m_texts)
                {
                    text.Value.id = "MISSING";
                }
            }
        }

        private void DestroyPlacementObjects()
        {
            if (m_placements == null)
            {
                return;
            }
            foreach (KeyValuePair<string, RectTransform> placement in m_placements)
            {
                RectTransform value = placement.Value;
                // Snapshots the children so the destroy loop does not walk the live child
                // collection.
                List<Transform> list = new List<Transform>(value.childCount);
                foreach (Transform item in value)
                {
                    list.Add(item);
                }
                for (int i = 0; i < list.Count; i++)
                {
                    // Object.Destroy is deferred to the end of the frame, so these children still
                    // exist until then.
                    UnityEngine.Object.Destroy(list[i].gameObject);
                }
            }
        }

        private void ResetImages()
        {
            if (m_images == null)
            {
                return;
            }
            foreach (KeyValuePair<string, Image> image in m_images)
            {
                // A null default sprite clears the image.
                image.Value.sprite = m_imageDefaults[image.Key];
            }
        }
    }
}
