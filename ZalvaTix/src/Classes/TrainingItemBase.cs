/*
 * Abstract view-model base; each subclass reports which training item type it is.
 */
using System;
using ZalvaTix.ViewModels;

namespace ZalvaTix.Classes
{
    using Enums;
    [Serializable]
    public abstract class TrainingItemBase : ViewModelBase
    {
        public abstract TrainingItemType ItemType { get; }
    }
}
