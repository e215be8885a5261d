/*
 * Turns a command's shortcut string into a Xamarin.Forms page, or null when nothing fits.
 * SearchSuitableViewForAsync first accepts only certain shortcut prefixes. It then compares the
 * first shortcut segment against a fixed set of names. After that it looks for a ContentPage type
 * in this assembly whose full name equals the segment, using reflection. Its last fallback is an
 * InfoList for editable business types. Pages found by reflection are built by GetPageFromType,
 * which can only call a constructor taking no arguments or exactly one.
 */
using JALRATO.BO.CRM;
using JALRATO.CORE;
using JALRATO.Helper;
using JALRATO.Interfaces;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using JALRATO.Helper.Extension;

namespace JALRATO.Views
{
    public static class ViewFactory
    {

        /// <summary>
        /// Lazily filled by GetAppPages on first use and kept for the life of the process; maps
        /// each page type's full name to its Type.
        /// </summary>
        private static Dictionary<string, Type> _appPages;

        // Create the view, asynchronously
        internal static async Task<Page> SearchSuitableViewForAsync(CmdArg Arg)
        {
            // Shortcuts that start with none of the JALRATO, pbs or Handover prefixes skip every
            // lookup and return null.
            if (Arg.ShortCut.MatchesRegExp(@"^JALRATO\.|^pbs\.", true) || Arg.ShortCut.MatchesRegExp(@"^Handover\..+", true))
            {
                // Every check below compares segment 0 ignoring case, and the first match wins.
                if (Arg.GetShortCutSegment(0).Equals("JALRATO.Commands", StringComparison.OrdinalIgnoreCase))
                {
                    return new Commands();
                }
                if (Arg.GetShortCutSegment(0).Equals("Handover.Functions.ConfirmSchedule", StringComparison.OrdinalIgnoreCase))
                {
                    return new Handover.Functions.ConfirmSchedule(Arg);
                }
                if (Arg.GetShortCutSegment(0).Equals("Handover.Functions.DeclineSchedule", StringComparison.OrdinalIgnoreCase))
                {
                    return new Handover.Functions.DeclineSchedule(Arg);
                }
                if (Arg.GetShortCutSegment(0).Equals("Handover.Functions.ApartmentList", StringComparison.OrdinalIgnoreCase))
                {
                    return new Handover.Functions.ApartmentList(Arg);
                }
                if (Arg.GetShortCutSegment(0).Equals("Handover.Functions.BuyerInfo", StringComparison.OrdinalIgnoreCase))
                {
                    return new Handover.Functions.BuyerInfo(Arg);
                }
                if (Arg.GetShortCutSegment(0).Equals("Handover.Functions.CheckList", StringComparison.OrdinalIgnoreCase))
                {
                    return new Handover.Functions.CheckList(Arg);
                }
                if (Arg.GetShortCutSegment(0).Equals("Handover.Functions.ECheckList", StringComparison.OrdinalIgnoreCase))
                {
                    return new Handover.Functions.ECheckList(Arg);
                }       
                if (Arg.GetShortCutSegment(0).Equals("JALRATO.BO.EAM.FREP", StringComparison.OrdinalIgnoreCase))
                {                  
                    // A FREP shortcut opens Defect only when Action is non-empty; with an empty
                    // Action it falls through to the app-page and editable-type lookups below.
                    if (Arg.Action != "")
                    {                        
                        return new Handover.Functions.Defect(Arg);
                    }                  
                }
                if (Arg.GetShortCutSegment(0).Equals("JALRATO.BO.CRM.NOTI", StringComparison.OrdinalIgnoreCase))
                {
                    return new Handover.Functions.Notification(Arg);
                }
                if (Arg.GetShortCutSegment(0).Equals("Handover.Functions.DoneRound1", StringComparison.OrdinalIgnoreCase))
                {
                    // The round pages are built without the argument.
                    return new Handover.Functions.DoneRound1();
                }                
                if (Arg.GetShortCutSegment(0).Equals("Handover.Functions.DoneRound2", StringComparison.OrdinalIgnoreCase))
                {
                    return new Handover.Functions.DoneRound2();
                }
                if (Arg.GetShortCutSegment(0).Equals("Handover.Functions.DefectRound1", StringComparison.OrdinalIgnoreCase))
                {
                    return new Handover.Functions.DefectRound1();
                }

                if (Arg.GetShortCutSegment(0).Equals("Handover.Functions.DefectRound2", StringComparison.OrdinalIgnoreCase))
                {
                    return new Handover.Functions.DefectRound2();
                }                                                                                                

                // Try to find the App specific page
                if (GetAppPages().TryGetValue(Arg.GetShortCutSegment(0), out Type newPageType))
                {
                    // Check to see if there is more than 1 constructor for the class.
                    // The 2 most common are the parameterless and the CmdArg version
                    var constructors = newPageType.GetConstructors().OrderByDescending(c => c.GetParameters().Count());
                    
                    // Constructors are sorted by descending parameter count, so with several the
                    // one-argument version is tried before the parameterless one. A constructor
                    // with two or more parameters yields null and the loop moves on. If no
                    // constructor works, the method ends with null.
                    if ( constructors.Count() == 1)
                    {
                        // if only 1 specific constructor exists, use it (if it is determinable how to create the page
                        return GetPageFromType(constructors.FirstOrDefault(), Arg);
                    }
                    else
                    {
                        foreach (var ctr in constructors)
                        {
                            var page = GetPageFromType(ctr, Arg);
                            if (page != null)
                                return page;
                        }
                    }                                                   
                }

                else if (JALRATOTypes.GetEditableTypes().ContainsKey(Arg.GetShortCutSegment(0)))
                {
                    // Fallback for a segment naming an editable business type that has no
                    // dedicated page.
                    return new InfoList(Arg);
                }
                else
                    await Task.Delay(100);
            }

            return null;
        }

        // lets say we find the constructor with 1 parameter.
        // It can only be a parameter of type CmdArg or of a type derived from CmdArg.
        static ContentPage GetPageFromType(System.Reflection.ConstructorInfo ctr, CmdArg Arg)
        {
            // The single parameter receives Arg, so Invoke throws if that parameter's type cannot
            // hold a CmdArg.
            if (ctr.GetParameters().Count() == 1)
            {
                return ctr.Invoke(new object[] { Arg }) as ContentPage;
            }
            else if (ctr.GetParameters().Count() == 0)
                return ctr.Invoke(null) as ContentPage;

            // Constructors with two or more parameters are not supported.
            return null;
        }

        static Dictionary<string, Type> GetAppPages()
        {
            if (_appPages == null)
            {
                _appPages = new Dictionary<string, Type>();
                // Only types in this assembly are scanned. Keys come from Type.ToString, so a
                // class Foo in namespace JALRATO.Views is stored as "JALRATO.Views.Foo". The
                // dictionary uses the default case-sensitive comparer, so unlike the checks above,
                // the shortcut segment must match this full name exactly, including case.
                foreach (var current in typeof(ViewFactory).Assembly.GetTypes())
                {
                    if (typeof(ContentPage).IsAssignableFrom(current))
                    {
                        _appPages.Add(current.ToString(), current);
                    }
                }
            }
            return _appPages;
        }
    }
}
