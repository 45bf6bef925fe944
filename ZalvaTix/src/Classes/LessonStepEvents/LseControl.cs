/*
 * Describes a lesson step event aimed at a named control, stored in XML as attributes, with two
 * flags that notify listeners only when their value actually changes.
 */
using ZalvaTix.Enums;
using System;
using System.Xml.Serialization;
using System.ComponentModel;

namespace ZalvaTix.Classes.LessonStepEvents
{
    [Serializable]
    public class LseControl : LessonStepEvent
    {
        bool pointerEventsDisabled;
        bool doubleClick;

        [XmlAttribute]
        public string ControlName { get; set; }
        [XmlAttribute]
        public string Path { get; set; }

        /// <summary>
        /// With DefaultValue false, XmlSerializer omits this attribute when it is false, and a
        /// missing attribute reads back as false.
        /// </summary>
        [DefaultValue(false)]
        [XmlAttribute]
        public bool PointerEventsDisabled
        {
            get
            {
                return pointerEventsDisabled;
            }

            set
            {
                // Comparing first means assigning the same value raises no change notification.
                if (pointerEventsDisabled != value)
                {
                    pointerEventsDisabled = value;
                    NotifyPropertyChanged("PointerEventsDisabled");
                }
            }
        }

        [DefaultValue(false)]
        [XmlAttribute]
        public bool DoubleClick
        {
            get
            {
                return doubleClick;
            }

            set
            {
                if (doubleClick != value)
                {
                    doubleClick = value;
                    NotifyPropertyChanged("DoubleClick");
                }
            }
        }


        /// <summary>
        /// Read-only and set at construction, so every instance reports the control event kind.
        /// </summary>
        public override LessonStepEventType Type { get; } = LessonStepEventType.lsetControl;
    }
}
