/*
 * Answers, for each product number, how many light channels and how many control channels a device
 * has, using two fixed tables built once in the static constructor; both lookups return -1 for an
 * unknown number. It also resolves a device's stored control element. When that element is an
 * IntValueSliderInput, its _conversion is replaced by the one from a freshly created remote of the
 * device's type, matched on command name. The static constructor runs before either table is read,
 * so callers need no set-up call.
 */
using BridgeApp.BLE.IR.ControlElements;
using BridgeApp.Model;
using BridgeApp.Model.RelationModel;
using Rg.Plugins.Popup.Events;
using Rg.Plugins.Popup.Pages;
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Essentials;

namespace BridgeApp.Utils
{
    /// <summary>
    /// Static-only helper; its state is the two tables, which nothing changes after
    /// construction.
    /// </summary>
    class DeviceHelper
    {
        /// <summary>
        /// Product number to light channel count; for example, "EP10428111" gives 16 and
        /// "EB10430848" gives 1.
        /// </summary>
        static Dictionary<string, int> _lightChannels;
        /// <summary>
        /// Product number to control channel count. It holds some numbers the light table lacks;
        /// for example, "EP10055386" is 0 here but has no light entry.
        /// </summary>
        static Dictionary<string, int> _controlChannels;

        /// <summary>
        /// Returns the light count for an exact, case-sensitive key match, else -1, so -1 means
        /// unknown while 0 would be a real count. A null productNr makes ContainsKey throw
        /// ArgumentNullException.
        /// </summary>
        public static int getLightChannelCount(string productNr)
        {
            // Value returned when the number is not in the table.
            int channelCount = -1;

            if (_lightChannels.ContainsKey(productNr))
                channelCount = _lightChannels[productNr];

            return channelCount;
        }

        /// <summary>
        /// Same lookup as getLightChannelCount, but against the control table. "EP10427619" gives 2
        /// here and 4 there, and "EP10055386" gives 0 here but -1 there, so the two results must be
        /// checked separately.
        /// </summary>
        public static int getControlChannelCount(string productNr)
        {
            int channelCount = -1;
            if (_controlChannels.ContainsKey(productNr))
                channelCount = _controlChannels[productNr];
            return channelCount;
        }

        /// <summary>
        /// Returns the control element to use for one device input relation. Only an element whose
        /// exact runtime type is IntValueSliderInput is changed, and it is changed in place: the
        /// object held by input receives the _conversion of the matching element from the device's
        /// remote definition and is itself returned. Any other element, or a device for which
        /// RemoteHelper gives no type, is returned as stored.
        /// </summary>
        public static IInputType GetControlElement(Device device, DeviceInputRelation input)
        {
            // The device's remote type, or null, which skips all adjustment.
            Type type = RemoteHelper.GetRemoteType(device);

            if (type != null)
            {
                // Activator.CreateInstance needs a public parameterless constructor on the type,
                // and the cast needs the type to implement IRemoteControls; a new remote is built
                // on every call.
                IRemoteControls remote = (IRemoteControls)Activator.CreateInstance(type);
                

                // Exact type comparison: a subclass of IntValueSliderInput fails this test and is
                // returned unchanged.
                if (input.controlElement.GetType() == typeof(IntValueSliderInput))
                {
                    // Finds the key of the remote's element with the same commandName. First
                    // throws InvalidOperationException when none matches; when several match, the
                    // first in enumeration order wins.
                    string matchID = remote.GetControlElements().Where(x => x.Value.commandName == input.controlElement.commandName).First().Key;
                    IntValueSliderInput sliderInput = (IntValueSliderInput)input.controlElement;
                    // The remote's element at that key is cast to IntValueSliderInput, so it must
                    // also be a slider or InvalidCastException is thrown. GetControlElements is
                    // called a second time here, and the key is looked up in that second result.
                    sliderInput._conversion = ((IntValueSliderInput)remote.GetControlElements()[matchID])._conversion;
                    return sliderInput;
                }

                // Elements of any other type keep whatever they were stored with.
                return input.controlElement;

            }
            else
            {
                return input.controlElement;
            }
        }

        /// <summary>
        /// Runs once, before the first access to any static member, and fills both tables.
        /// Collection initializers call Add, so a product number listed twice in one table throws
        /// ArgumentException here. After that, every later use of the class fails with
        /// TypeInitializationException.
        /// </summary>
        static DeviceHelper()
        {
            // Counts here range from 1 to 16. Keys are bare product number strings and must match
            // the caller's text exactly.
            _lightChannels = new Dictionary<string, int>
            {
                { "EP10427206",2 },
                { "EP10427213",2 },
                { "EP10427220",2 },
                
                { "EB10430848",1 },
                { "EB10430862",1 },
                { "EB10430886",1 },
                { "EB10430909",1 },
                { "EB10430404",1 },
                { "EB10430428",1 },
                { "EB10430466",1 },
                { "EB10430497",1 },
                { "EB10430459",1 },

                { "EB10430602",1 },
                { "EB10430626",1 },
                { "EB10430633",1 },
                { "EB10430640",1 },

                { "EB10430855",1 },
                { "EB10430879",1 },
                { "EB10430893",1 },
                { "EB10430916",1 },

                { "EB10430411",1 },
                { "EB10430435",1 },
                { "EB10430442",1 },
                { "EB10430473",1 },
                { "EB10430480",1 },
                
                { "EP10055317",1 },
                { "EP10427749",1 },

                { "EP10428128",1 },

                { "EP10055393",1 },
                { "EP10425875",1 },

                { "EP10002472",1 },
                { "EP10002489",1 },
                { "EP10002496",1 },

                { "EP10428517",1 },
                { "EP10428531",1 },

                { "EP10425288",1 },
                { "EP10425295",2 },
                { "EP10425301",1 },
                
                { "EP10425707",1 },
                { "EP10425783",1 },
                { "EP10426704",1 },
                { "EP10426728",1 },
                { "EP10426735",1 },
                { "EP10426742",2 },
                { "EP10426759",2 },
                { "EP10426803",2 },
                { "EP10426810",2 },
                { "EP10427374",2 },
                { "EP10427428",2 },
                { "EP10427435",2 },
                { "EP10427459",2 },
                { "EP10427619",4 },
                { "EP10428067",1 },
                { "EP10428111",16 },
                
                { "EP10427756",1 },
                { "EP10427763",1 },
                { "EP10427787",2 },
                { "EP10427794",2 },

                { "EP10425042",1 },
                { "EP10425059",1 },
                { "EP10425332",1 },
                { "EP10425882",1 },
                { "EP10426711",1 },
                { "EP10427312",1 },
                { "EP10427404",2 },
                { "EP10427442",2 },
                { "EP10427602",4 },
                { "EP10427824",2 },

                { "EP10002465",1 },
                { "EP10426445",2 },
                { "EP10426452",2 },
                { "EP10426469",2 },
                { "EP10426476",2 },
                { "EP10426483",2 },
                { "EP10426490",2 },
                { "EP10427305",1 },
                { "EP10427367",1 },

                { "EP10428500",1 },
                { "EP10428524",1 },

                { "EP10460104",2 },
                { "EP10460111",2 },
                { "EP10460128",2 },
                { "EP10460135",2 },
                { "EP10460142",2 },

                { "EP10510021",1 },
                { "EP10510038",1 },
                { "EP10510052",1 },
                { "EP10510007",1 },
                { "EP10510014",1 },
                { "EP10510045",1 },

                { "EP10510724",1 },
                { "EP10510731",1 },
                { "EP10510793",1 },
                { "EP10510700",1 },
                { "EP10510717",1 },
                { "EP10510786",1 },

                { "EP10426018",1 },
                { "EP10425776",1 },
                { "EP10425851",1 },
                { "EP10426001",1 },
                { "EP10427008",1 },
                { "EP10426032",1 },
                { "EP10426056",1 },
                { "EP10426162",2 },
                { "EP10427022",1 },
                { "EP10427350",1 },

                { "EP10425868",1 },
                { "EP10426025",1 },
                { "EP10426049",1 },
                { "EP10426155",2 },
                { "EP10427015",1 },
                { "EP10427343",1 },

                { "EP10427510",1 },

                { "EP10427862",1 }, 
                { "EP10427886",1 },
                { "EP10427893",1 },

                { "EP10428074",1 },
                { "EP10428081",1 },

                { "EP10428548",1 },
                { "EP10428609",1 },

                { "EP10427541",1 },
                { "EP10427558",1 },
                { "EP10427879",1 },

                { "EP10427909",1 },
                { "EP10427916",1 },
                { "EP10427923",1 },
                { "EP10427930",1 },
                { "EP10427947",1 },
                { "EP10427954",1 },
                
                { "EP10428555",1 },
                { "EP10428623",1 },
                { "EP10428661",1 },
                { "EP10428685",1 },
                { "EP10428708",1 },
                { "EP10428715",1 },
                
                { "EP10451706",2 },
                { "EP10451713",2 },
                { "EP10451768",2 },
                { "EP10451775",2 },

                { "EP10427503",1 },

                { "EM10055300",1 },
                { "EM10055324",1 },
                { "EM10002106",1 },
                { "EM10002113",1 },
                { "EM10055010",1 },
                { "EM10055058",1 },

                { "EM10425103",1 },
                { "EB10430619",1 },

                { "EM10210709",1 },

                { "EM10425004",1 },

                { "EM10410017",1 },
                { "EM10410048",1 },

                { "EM10055089",1 },
                { "EM10055096",1 },

                { "EM10055508", 1},
                { "EM10055515", 1},

                { "EM10025211", 1},
                { "EM10025228", 1 },
                { "EM10025235", 1 },
                { "EM10025310", 1 },
                { "EM10025327", 1 },
                { "EM10025334", 1 },

                { "EM10041006",1 },
                { "EM10041020",1 },

                { "EM10015014",1 },
                { "EM10015113",1 },
                { "EM10015212",1 },
                { "EM10015311",1 },    
                { "EM10015410",1 },
                { "EM10015472",2  },
                { "EM10015519",1 },
                { "EM10015618",1 },
                { "EM10015649",1 },
                { "EM10015717",1 },
                { "EM10015816",1 },
                { "EM10015915",1 },
            };

            // Counts here range from 0 to 2. A 0 marks a listed device with no control channel,
            // which getControlChannelCount returns as 0 rather than -1.
            _controlChannels = new Dictionary<string, int>
            {
                { "EP10427206",2 },
                { "EP10427213",2 },
                { "EP10427220",2 },

                { "EB10430848",0 },
                { "EB10430862",0 },
                { "EB10430886",0 },
                { "EB10430909",0 },
                { "EB10430404",0 },
                { "EB10430428",0 },
                { "EB10430466",0 },
                { "EB10430497",0 },
                { "EB10430459",0 },

                { "EB10430602",0 },
                { "EB10430626",0 },
                { "EB10430633",0 },
                { "EB10430640",0 },

                { "EB10430855",0 },
                { "EB10430879",0 },
                { "EB10430893",0 },
                { "EB10430916",0 },

                { "EB10430411",0 },
                { "EB10430435",0 },
                { "EB10430442",0 },
                { "EB10430473",0 },
                { "EB10430480",0 },

                { "EP10055317",0 },

                { "EP10427749",0 },

                { "EP10428128",0 },

                { "EP10055393",0 },
                { "EP10425875",0 },

                { "EP10002472",0 },
                { "EP10002489",0 },
                { "EP10002496",0 },

                { "EP10428517",0 },
                { "EP10428531",0 },

                { "EP10055386",0 },

                { "EP10425288",1 },
                { "EP10425295",1 },
                { "EP10425301",1 },
                { "EP10425325",0 },
                { "EP10425707",0 },
                { "EP10425783",0 },
                { "EP10425790",0 },
                { "EP10426704",0 },
                { "EP10426728",1 },
                { "EP10426735",1 },
                { "EP10426742",1 },
                { "EP10426759",1 },
                { "EP10426803",1 },
                { "EP10426810",1 },
                { "EP10427329",0 },
                { "EP10427374",2 },
                { "EP10427428",2 },
                { "EP10427435",2 },
                { "EP10427459",2 },
                { "EP10427619",2 },
                { "EP10428067",0 },
                { "EP10428111",1 },
                { "EP10427756",0 },
                { "EP10427763",1 },
                { "EP10427770",0 },
                { "EP10427787",2 },
                { "EP10427794",2 },

                { "EP10055379",0 },
                { "EP10425042",1 },
                { "EP10425059",0 },
                { "EP10425332",1 },
                { "EP10425882",0 },
                { "EP10426711",0 },
                { "EP10427312",0 },
                { "EP10427404",2 },
                { "EP10427442",2 },
                { "EP10427602",2 },
                { "EP10427824",2 },

                { "EP10002465",0 },
                { "EP10426445",2 },
                { "EP10426452",2 },
                { "EP10426469",2 },
                { "EP10426476",2 },
                { "EP10426483",2 },
                { "EP10426490",2 },
                { "EP10427305",0 },
                { "EP10427367",0 },

                { "EP10428500",1 },
                { "EP10428524",1 },

                { "EP10460104",2 },
                { "EP10460111",2 },
                { "EP10460128",2 },
                { "EP10460135",2 },
                { "EP10460142",2 },

                { "EP10510021",0 },
                { "EP10510038",0 },
                { "EP10510052",0 },
                { "EP10510007",0 },
                { "EP10510014",0 },
                { "EP10510045",0 },

                { "EP10510724",0 },
                { "EP10510731",0 },
                { "EP10510755",0 },
                { "EP10510793",0 },
                { "EP10510700",0 },
                { "EP10510717",0 },
                { "EP10510748",0 },
                { "EP10510786",0 },

                { "EP10426018",0 },
                { "EP10425776",0 },
                { "EP10425851",0 },
                { "EP10426001",0 },
                { "EP10427008",0 },
                { "EP10426032",0 },
                { "EP10426056",0 },
                { "EP10426070",0 },
                { "EP10426162",2 },
                { "EP10427022",0 },
                { "EP10427350",0 },

                { "EP10425868",0 },
                { "EP10426025",0 },
                { "EP10426049",0 },
                { "EP10426063",0 },
                { "EP10426155",2 },
                { "EP10427015",0 },
                { "EP10427343",0 },

                { "EP10427510",0 },

                { "EP10427862",0 }, 
                { "EP10427886",0 },
                { "EP10427893",0 },

                { "EP10428074",0 },
                { "EP10428081",0 },

                { "EP10428548",0 },
                { "EP10428609",0 },

                { "EP10427541",0 },
                { "EP10427558",0 },
                { "EP10427879",0 },

                { "EP10427909",0 },
                { "EP10427916",0 },
                { "EP10427923",0 },
                { "EP10427930",0 },
                { "EP10427947",0 },
                { "EP10427954",0 },

                { "EP10428555",0 },
                { "EP10428623",0 },
                { "EP10428661",0 },
                { "EP10428685",2 },
                { "EP10428708",0 },
                { "EP10428715",0 },

                { "EP10451706",2 },
                { "EP10451713",2 },
                { "EP10451768",2 },
                { "EP10451775",2 },

                { "EP10427503",0 },

                { "EM10055300",0 },
                { "EM10055324",0 },
                { "EM10002106",0 },
                { "EM10002113",0 },
                { "EM10055010",0 },
                { "EM10055058",0 },

                { "EM10425103",0 },
                { "EM10425127",0 },
                { "EB10430619",0 },

                { "EM10210709",0 },

                { "EM10425004",0 },
                { "EM10425028",0 },

                { "EM10410017",0 },
                { "EM10410024",0 },
                { "EM10410048",0 },
                { "EM10410055",0 },

                { "EM10055089",0 },
                { "EM10055096",0 },

                { "EM10055508", 0},
                { "EM10055515", 0},

                { "EM10025211", 0},
                { "EM10025228", 0 },
                { "EM10025235", 0 },
                { "EM10025310", 0 },
                { "EM10025327", 0 },
                { "EM10025334", 0 },

                { "EM10041006",0 },
                { "EM10041020",0 },

                { "EM10015014",0 },
                { "EM10015113",0 },
                { "EM10015212",0 },
                { "EM10015311",0 },
                { "EM10015410",0 },
                { "EM10015472",0 },
                { "EM10015519",0 },
                { "EM10015618",0 },
                { "EM10015649",0 },
                { "EM10015717",0 },
                { "EM10015816",0 },
                { "EM10015915",0 },
            };
        }
    }
}
