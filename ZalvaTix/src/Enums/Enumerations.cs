using System;

namespace ZalvaTix.Enums
{
    /********************************************/
    /*           Lesson enumerations            */
    /********************************************/
    #region Lesson enumerations

    /// <summary>
    /// Defines type of a Lesson.
    /// </summary>
    [Serializable()]
    public enum LessonType
    {
        /// <summary>Defines standard lesson type.</summary>
        ltDefault,
        /// <summary>Defines Feature lesson type.</summary>
        ltFeature
    }

    /// <summary>Defines starting state of a lesson step.</summary>
    [Serializable()]
    public enum LessonStepType
    {
        /// <summary>Default type.</summary>
        lstDefault,
        /// <summary>Nonvisual type. Can't be displayed.</summary>
        lstNonVisual,
        /// <summary>Lesson completed type. End of lesson.</summary>
        lstCompleted,
        /// <summary>Lesson canceled type. End of lesson.</summary>
        lstCanceled,
        /// <summary>Decision type. Back navigation returns to the last step of this type.</summary>
        lstDecision
    }

    /// <summary>Defines event type that start lesson final-steps of a lesson.</summary>
    [Serializable()]
    public enum LessonStepEventType
    {
        /// <summary>
        /// Default value for an event whose kind is not set.
        /// </summary>
        lsetUndefined,
        lsetControl,
        lsetHighlightControl,
        lsetNewContext,
        lsetCloseContext,
        lsetCondition,
        /// <summary>
        /// Raised by the info box navigation buttons, together with lsetNavigateBack.
        /// </summary>
        lsetNavigateNext,
        lsetNavigateBack,
        lsetCancel,
        lsetNextLesson
    }

    /// <summary>Defines condition type for Condition lesson step event.</summary>
    [Serializable()]
    public enum LessonStepEventConditionType
    {
        /// <summary>
        /// Default value for a condition whose kind is not set.
        /// </summary>
        lsectUndefined,
        lsectBasic,
        lsectControl,
        lsectChecked,
        lsectCustom,
        lsectChildCount
    }

    /********************************************/
    /*       LessonStepInfobox enumerations     */
    /********************************************/
    #region LessonStepInfobox enumerations

    /// <summary>Defines if the Infobox window is ready for drawing.</summary>
    public enum LessonStepState
    {
        /// <summary>
        /// A step starts as Default, becomes Active while it is shown and Completed after that.
        /// </summary>
        Default, Active, Completed
    }

    /// <summary>Defines Infobox window position. Predefined values.</summary>
    public enum InfoWindowPosition
    {
        /// <summary>Default position.</summary>
        iwpDefault = 0,
        /// <summary>On the left hand side of the point.</summary>
        iwpLeft,
        /// <summary>On the left hand side of the point and on the top.</summary>
        iwpTopLeft,
        /// <summary>On the top of the point.</summary>
        iwpTop,
        /// <summary>On the right hand side of the point and on the top.</summary>
        iwpTopRight,
        /// <summary>On the right hand side of the point.</summary>
        iwpRight,
        /// <summary>On the right hand side of the point and on the bottom.</summary>
        iwpBottomRight,
        /// <summary>On the bottom of the point.</summary>
        iwpBottom,
        /// <summary>On the left hand side of the point and on the bottom.</summary>
        iwpBottomLeft,
    }

    #endregion //LessonStepInfobox enumerations

    #endregion Lesson enumerations

    /********************************************/
    /*       RegistrationInfo enumerations      */
    /********************************************/
    #region RegistrationInfo enumerations

    [Serializable()]
    public enum LicenseType
    {
        /// <summary>
        /// Default value until a real license type is assigned.
        /// </summary>
        licUndefined, // Undefined, used for initialization
        licStandard,  // Standard license
        licEasy       // Easy license (1 person)
    }

    #endregion RegistrationInfo enumerations

    /********************************************/
    /*        TrainingItem enumerations         */
    /********************************************/
    #region TrainingItem enumerations

    public enum TrainingItemType
    {
        /// <summary>
        /// Default value for an item whose kind is not set.
        /// </summary>
        titUndefined,
        titTraining,
        titLesson,
        titStep,
        titEvent
    }

    #endregion TrainingItem enumerations
}
