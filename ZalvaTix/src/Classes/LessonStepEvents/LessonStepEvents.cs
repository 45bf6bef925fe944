/*
 * Kinds of lesson-step event, each stored as XML attributes on its element. Every class reports a
 * fixed Type from LessonStepEventType. Because Type is get-only, XmlSerializer does not write it;
 * it follows from the class that is created. DefaultValue tells XmlSerializer to leave out a
 * property whose value equals it, so zero edges and true locks do not appear in the XML.
 * DefaultValue does not set the value, though, so the true locks also need their property
 * initializers.
 */
using System;
using System.ComponentModel;
using System.Xml.Serialization;
using ZalvaTix.Enums;

namespace ZalvaTix.Classes.LessonStepEvents
{
    /// <summary>
    /// A click on a control that the step highlights; the relative edges and locks lay out the
    /// highlight around it.
    /// </summary>
    [Serializable]
    public class LseHighlightedControl : LseControl
    {
        /// <summary>
        /// The relative edge and size values are written only when they are not 0.
        /// </summary>
        [XmlAttribute, DefaultValue(0d)] public double RelativeLeft { get; set; }
        [XmlAttribute, DefaultValue(0d)] public double RelativeTop { get; set; }
        [XmlAttribute, DefaultValue(0d)] public double RelativeRight { get; set; }
        [XmlAttribute, DefaultValue(0d)] public double RelativeBottom { get; set; }
        [XmlAttribute, DefaultValue(0d)] public double RelativeWidth { get; set; }
        [XmlAttribute, DefaultValue(0d)] public double RelativeHeight { get; set; }
        /// <summary>
        /// The initializer and DefaultValue(true) must stay in step. If the initializer were
        /// removed, a lock that was omitted when saved as true would load back as false.
        /// </summary>
        [XmlAttribute, DefaultValue(true)] public bool LockLeft { get; set; } = true;
        [XmlAttribute, DefaultValue(true)] public bool LockTop { get; set; } = true;
        [XmlAttribute, DefaultValue(true)] public bool LockRight { get; set; } = true;
        [XmlAttribute, DefaultValue(true)] public bool LockBottom { get; set; } = true;

        public override LessonStepEventType Type { get; } = LessonStepEventType.lsetHighlightControl;
    }

    /// <summary>
    /// Met when Property of the object (or of the child ObjectName of ParentName) has Value.
    /// </summary>
    [Serializable]
    public class LseCondition : LessonStepEvent
    {
        /// <summary>
        /// Only XmlAttribute is set here, with no DefaultValue, so each non-null property is
        /// written even when it holds an empty value.
        /// </summary>
        [XmlAttribute] public LessonStepEventConditionType ConditionType { get; set; }
        [XmlAttribute] public string ObjectName { get; set; }
        [XmlAttribute] public string ParentName { get; set; }
        [XmlAttribute] public string Property { get; set; }
        [XmlAttribute] public string Value { get; set; }

        public override LessonStepEventType Type { get; } = LessonStepEventType.lsetCondition;
    }

    /// <summary>
    /// The window Name opened.
    /// </summary>
    [Serializable]
    public class LseNewContext : LessonStepEvent
    {
        [XmlAttribute] public string Name { get; set; }

        public override LessonStepEventType Type { get; } = LessonStepEventType.lsetNewContext;
    }

    [Serializable]
    public class LseNavigateNext : LessonStepEvent
    {
        public override LessonStepEventType Type { get; } = LessonStepEventType.lsetNavigateNext;
    }

    [Serializable]
    public class LseNavigateBack : LessonStepEvent
    {
        public override LessonStepEventType Type { get; } = LessonStepEventType.lsetNavigateBack;
    }

    [Serializable]
    public class LseCancel : LessonStepEvent
    {
        public override LessonStepEventType Type { get; } = LessonStepEventType.lsetCancel;
    }

    /// <summary>
    /// Offers the lesson LessonID once this one is completed.
    /// </summary>
    [Serializable]
    public class LseNextLesson : LessonStepEvent
    {
        /// <summary>
        /// The Guid is written as an attribute in its standard hyphenated text form.
        /// </summary>
        [XmlAttribute] public Guid LessonID { get; set; }

        public override LessonStepEventType Type { get; } = LessonStepEventType.lsetNextLesson;
    }
}
