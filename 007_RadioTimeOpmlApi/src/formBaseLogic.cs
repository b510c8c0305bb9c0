/*
 * Holds plain data for a form submission and for conditional navigation, plus a base class for
 * form logic. formBaseLogic is bound to one component ID and offers two empty virtual hooks,
 * ExecuteLogic (which receives an msFormModel) and OnOpenAction, for subclasses to override.
 * msFormModel carries one submission: its uid, an optional client ID, the pressed button index, a
 * reset flag and a list of msFormComponentModel entries, each an id with a changed flag.
 * msGotoModel stores target tab IDs, users and a rule on a triggering component, and
 * checkCondition tests a value against that rule; msGotoAnimationModel holds a position, a sleep
 * time and users.
 */
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Net.Mail;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.ComponentModel.Composition.Primitives;

using syvelin;

/// <summary>
/// Base for per-component form logic; the component ID is fixed by the constructor and exposed
/// read-only.
/// </summary>
public class formBaseLogic
{

    public formBaseLogic(string formComponentID)
    {
        _formComponentID = formComponentID;
    }

    private string _formComponentID = "";

    
    //// Property

    public string formComponentID
    {
        get
        {
           return _formComponentID; 
        }
    }



    /// <summary>
    /// Virtual Methods Definition
    /// </summary>


    public virtual void ExecuteLogic(msFormModel form)
    {
    }

    /// <summary>
    /// This hook and ExecuteLogic are both empty, so a subclass that overrides neither reacts to
    /// nothing.
    /// </summary>
    public virtual void OnOpenAction()
    {
    }
}

/// <summary>
/// The id and isChanged values are set once by the constructor and only read afterwards.
/// </summary>
public class msFormComponentModel
{
    public msFormComponentModel(string id, bool isChanged)
    {
        _id = id;
        _isChanged = isChanged;
    }

    private string _id = "";
    private bool _isChanged = false;

    public string id
    {
        get { return _id; }
    }

    public bool isChanged
    {
        get { return _isChanged; }
    }

}
public class msFormModel
{
    /// <summary>
    /// The components list is stored by reference, so later changes to the caller's list show
    /// through components; clientID is empty when omitted.
    /// </summary>
    public msFormModel(string uid, int pressedButton, List<msFormComponentModel> components, bool isResetButton, string clientID = "")
    {
        _uid = uid;
        _pressedButton = pressedButton;
        _components = components;
        _isResetButton = isResetButton;
        _clientID = clientID;
    }
    private string _uid = "";
    private string _clientID = "";
    /// <summary>
    /// These field defaults are always overwritten, because the constructor is the only way to
    /// create an instance.
    /// </summary>
    private int _pressedButton = -1;
    private bool _isResetButton = false;
    private List<msFormComponentModel> _components = new List<msFormComponentModel>();

    public string uid { get { return _uid; } }
    public string clientID { get { return _clientID; } }
    public int pressedButton { get { return _pressedButton; } }
    public bool isResetButton { get { return _isResetButton; } }
    public List<msFormComponentModel> components { get { return _components; } }
}
/// <summary>
/// Every setting is a public read-write string, so Condition and CheckValue are not checked until
/// checkCondition runs; Viewtime and Recheck are only stored in this class.
/// </summary>
class msGotoModel
{

    private string _primary_tab_id = "";
    private string _secondary_tab_id = "";
    private List<string> _users = new List<string>();
    private string _triggersComponentID = "";
    private string _condition = "";
    private string _checkValue = "";
    private string _viewtime = "";
    private string _recheck = "";    

    public string Primary_tab_id
    {
        get
        {
            return _primary_tab_id;
        }

        set
        {
            _primary_tab_id = value;
        }
    }

    public string Secondary_tab_id
    {
        get
        {
            return _secondary_tab_id;
        }

        set
        {
            _secondary_tab_id = value;
        }
    }

    public List<string> Users
    {
        get
        {
            return _users;
        }

        set
        {
            _users = value;
        }
    }

    public string TriggersComponentID
    {
        get
        {
            return _triggersComponentID;
        }

        set
        {
            _triggersComponentID = value;
        }
    }

    public string Condition
    {
        get
        {
            return _condition;
        }

        set
        {
            _condition = value;
        }
    }

    public string CheckValue
    {
        get
        {
            return _checkValue;
        }

        set
        {
            _checkValue = value;
        }
    }

    public string Viewtime
    {
        get
        {
            return _viewtime;
        }

        set
        {
            _viewtime = value;
        }
    }

    public string Recheck
    {
        get
        {
            return _recheck;
        }

        set
        {
            _recheck = value;
        }
    }

    /// <summary>
    /// Returns true when the given value satisfies Condition against CheckValue. With "lower" the
    /// value must be below CheckValue, with "equal" it must be the same, and with "greater" it must
    /// be above it; any other Condition gives false. Both sides first go through the same
    /// conversion. Example: actualValue "on", CheckValue "0" and Condition "greater" compare 1 &gt;
    /// 0 and return true.
    /// </summary>
    public bool checkCondition(string actualValue)
    {
        bool _result = false;

        double valueToCheck = Double.NaN;
        double actualVal = Double.NaN;

        // ON, TRUE and 1 in any letter case become 1, and OFF, FALSE and 0 become 0. Other text is
        // parsed as a number in the current culture; Double.TryParse sets 0 when parsing fails, so
        // text such as "abc" compares as 0.
        if (actualValue.ToUpper() == "ON" || actualValue.ToUpper() == "TRUE" || actualValue.ToUpper() == "1")
        {
            valueToCheck = (double)1;
        }
        else if (actualValue.ToUpper() == "OFF" || actualValue.ToUpper() == "FALSE" || actualValue.ToUpper() == "0")
        {
            valueToCheck = (double)0;
        }
        else
        {
            Double.TryParse(actualValue, out valueToCheck);
        }


        if (_checkValue.ToUpper() == "ON" || _checkValue.ToUpper() == "TRUE" || _checkValue.ToUpper() == "1")
        {
            actualVal = (double)1;
        }
        else if (_checkValue.ToUpper() == "OFF" || _checkValue.ToUpper() == "FALSE" || _checkValue.ToUpper() == "0")
        {
            actualVal = (double)0;
        }
        else
        {
            Double.TryParse(_checkValue, out actualVal);
        }



        if ((valueToCheck != Double.NaN) && (actualVal != Double.NaN))
        {

            // Condition is matched case-sensitively, so "Lower" matches none of the three
            // branches.
            if (_condition == "lower")
            {
                if (valueToCheck < actualVal)
                {
                    _result = true;
                }
            }

            if (_condition == "equal")
            {
                if (valueToCheck == actualVal)
                {
                    _result = true;
                }
            }

            if (_condition == "greater")
            {
                if (valueToCheck > actualVal)
                {
                    _result = true;
                }
            }

        }

        return _result;

    }

}

class msGotoAnimationModel
{
    /// <summary>
    /// The users list is kept by reference, not copied.
    /// </summary>
    public msGotoAnimationModel(int x, int y, double sleepTime, List<string> users)
    {
        _x = x;
        _y = y;
        _sleepTime = sleepTime;
        _users = users;
    }

    private int _x = -1;
    private int _y = -1;
    private List<string> _users = new List<string>();
    private double _sleepTime = -1;

    public int x
    {
        get
        {
            return _x;
        }

        set
        {
            _x = value;
        }
    }
    public int y
    {
        get
        {
            return _y;
        }

        set
        {
            _y = value;
        }
    }
    public double sleepTime
    {
        get
        {
            return _sleepTime;
        }

        set
        {
            _sleepTime = value;
        }
    }

    public List<string> users
    {
        get
        {
            return _users;
        }

        set
        {
            _users = value;
        }
    }
}
