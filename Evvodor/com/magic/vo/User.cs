/*
 * Holds the logged-in user's identity, credentials, role type and assigned product ids.
 */
using MvvmFoundation.Wpf;
using System;
using evranex.com.magic.enums;


namespace evranex.com.magic.vo
{
    /// <summary>
    /// Only FirstName raises PropertyChanged, so bindings update on first-name changes alone.
    /// AssignedProducts is null until it is set.
    /// </summary>
    public class User:ObservableObject
    {
        string _strFirstName;
        public string FirstName { 
            get { return _strFirstName; }
            set{
                _strFirstName = value;
                RaisePropertyChanged("FirstName");
            }        }
        public string LastName { get; set; }
        public string Title { get; set; }
        public string ImageSource { get; set; }
        public string LoginID { get; set; }
        public string Password { get; set; }
        public string GUID { get; set; }
        public UserType Type { get; set; }
        public String [] AssignedProducts { get; set; }
       

    }
}
