/*
 * Serializable data for sound lookup: IdentifiedAudioClip pairs a clip with a string ID and a
 * SoundType, and AudioClipsCategory groups such entries under its own ID.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace AlreNor.Services.GameTools.Sound.models
{
    [Serializable]
    public class IdentifiedAudioClip
    {
        public String ID;
        /// <summary>
        /// Lets data saved under the old field name type load into Type.
        /// </summary>
        [UnityEngine.Serialization.FormerlySerializedAs("type")]
        public SoundType Type;
        public AudioClip AudioClip;

        /// <summary>
        /// Leaves Type at its default value.
        /// </summary>
        public IdentifiedAudioClip(AudioClip audioClip, String id)
        {
            this.AudioClip = audioClip;
            ID = id;
        }

        public IdentifiedAudioClip(AudioClip audioClip, String id, SoundType type)
        {
            this.AudioClip = audioClip;
            ID = id;
            Type = type;
        }

        public override string ToString()
        {
            // Multi-line text listing the ID, type and clip, for logging.
            return "IdentifiedAudioClip{ " +
                    "\nID : " + ID +
                    "\ntype : " + Type +
                    "\nAudioClip" + AudioClip+
                    "\n}";
        }
    }

    [Serializable]
    public class AudioClipsCategory
    {
        public String ID;
        public List<IdentifiedAudioClip> AudioClips;

        public AudioClipsCategory(List<IdentifiedAudioClip> audioClips, String id)
        {
            AudioClips = audioClips;
            ID = id;
        }
    }
}
