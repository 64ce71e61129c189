/*
 * Holds one entry of a customizable host button set: icon, name, label, active flag and sort
 * value. Each property writes through SetProperty, so bound views are notified only when the value
 * actually changes. The type has no other behavior, and nothing here orders or checks the Sort
 * values.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using ValdeTec.Sqllite.Entities;
using ValdeTec.UIHandle;
using System.Windows;
using System.Windows.Controls;

namespace ValdeTec.Models
{
    public class HostCustomItem:ObservableObject
    {
        private string _icon;
        public string Icon
        {
            get { return _icon; }
            set
            {
                SetProperty(ref _icon, value);
            }
        }
        private string _name;
        public string Name
        {
            get { return _name; }
            set
            {
                SetProperty(ref _name, value);
            }
        }
        private string _label;
        public string Label
        {
            get { return _label; }
            set
            {
                SetProperty(ref _label, value);
            }
        }

        private bool _isActive;
        public bool IsActive
        {
            get { return _isActive; }
            set
            {
                SetProperty(ref _isActive, value);
            }
        }
        private int _sort;
        public int Sort
        {
            get { return _sort; }
            set
            {
                SetProperty(ref _sort, value);
            }
        }
    }
}
