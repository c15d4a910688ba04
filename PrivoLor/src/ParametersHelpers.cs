/*
 * Saves and restores the main window's layout: the order, width and visibility of the lvCalls grid
 * columns, and the window's size, position and state, through coldefs.xml in the current working
 * directory. A column is hidden by setting its width to 0, and ColDefinition.WidthBeforeHide keeps
 * the width to restore. PopulateFormParams loads the settings, and SetColumnsAndForm applies them
 * and builds the column menu whose items carry the ColDefinitions. UpdateColWidthsMenuItems and
 * SaveColumnsAndFormState read that menu back, so both need SetColumnsAndForm to have run first.
 */
using GlobalTypes.Interaction;
using ObjectToXmlSerialization = GlobalTypes.Configurations.XmlObjectSerialization;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace PrivoLor
{
    /// <summary>
    /// The XML-serialized layout; FState stores a WindowState value cast to int.
    /// </summary>
    public class FormParams
    {
        public List<ColDefinition> colDefinitions { get; set; }

        public double FWidth { get; set; }

        public double FHeight { get; set; }

        public double FTop { get; set; }

        public double FLeft { get; set; }

        public int FState { get; set; }

    }

    class ParametersHelpers
    {

        /// <summary>
        /// Loads only when fParams is null; an existing instance is left as it is, and if the file
        /// is missing fParams stays null.
        /// </summary>
        public static void PopulateFormParams(ref FormParams fParams)
        {
            if (fParams != null)
            {
            }
            else
            {
                if (File.Exists("coldefs.xml"))
                {
                    fParams = (FormParams)ObjectToXmlSerialization.DeserializeObjSettings("coldefs.xml", typeof(FormParams));

                }

            }
        }

        /// <summary>
        /// fParams must be non-null and have colDefinitions, or the foreach throws.
        /// </summary>
        public static void SetColumnsAndForm(MonitorUI monitorUI, FormParams fParams)
        {
            ContextMenu columnsVisibilityContextMenu = new ContextMenu();
            columnsVisibilityContextMenu.StaysOpen = true;
            // When the menu closes, unchecked columns get width 0 and checked ones get
            // WidthBeforeHide back. A visible column the user resized is remembered first: width
            // 120 with WidthBeforeHide 80 stores 120 and keeps 120.
            columnsVisibilityContextMenu.Closed += new RoutedEventHandler((s, se) =>
            {

                foreach (MenuItem mi in columnsVisibilityContextMenu.Items)
                {                    
                    string header = Application.Current.FindResource(((ColDefinition)mi.Tag).ColumnId).ToString();
                    if (!mi.IsChecked)
                    {
                        ((GridView)monitorUI.lvCalls.View).Columns.FirstOrDefault(c => c.Header.ToString() == header).Width = 0;
                    }
                    else
                    {
                        if (((GridView)monitorUI.lvCalls.View).Columns.FirstOrDefault(c => c.Header.ToString() == header).Width != 0
                            && ((GridView)monitorUI.lvCalls.View).Columns.FirstOrDefault(c => c.Header.ToString() == header).Width != ((ColDefinition)mi.Tag).WidthBeforeHide)
                        {
                            ((ColDefinition)mi.Tag).WidthBeforeHide = ((GridView)monitorUI.lvCalls.View).Columns.FirstOrDefault(c => c.Header.ToString() == header).Width;
                        }
                        ((GridView)monitorUI.lvCalls.View).Columns.FirstOrDefault(c => c.Header.ToString() == header).Width = ((ColDefinition)mi.Tag).WidthBeforeHide;
                    }
                }

            });


            // i is the next target position; only columns that are found advance it, so the grid
            // follows the saved order. For example, saved [B, A] moves B to 0 and A to 1.
            int i = 0;
            int itemIndex = 0;
            foreach (ColDefinition cd in fParams.colDefinitions)
            {
                itemIndex = 0;
                GridViewColumn gvc = ((GridView)monitorUI.lvCalls.View).Columns.FirstOrDefault(c => c.Header == Application.Current.FindResource(cd.ColumnId));

                if (gvc != null)
                {
                    // Hidden columns get width 0, and only visible widths update WidthBeforeHide.
                    gvc.Width = (cd.Show) ? cd.Width : 0;

                    
                    if (gvc.Width != 0)
                    {
                        cd.WidthBeforeHide = gvc.Width;
                    }

                    itemIndex = ((GridView)monitorUI.lvCalls.View).Columns.IndexOf(gvc);
                    ((GridView)monitorUI.lvCalls.View).Columns.Move(itemIndex, i++);

                    cd.CurrentIndex = ((GridView)monitorUI.lvCalls.View).Columns.IndexOf(gvc);

                    MenuItem mi = new MenuItem();
                    mi.IsCheckable = true;
                    mi.StaysOpenOnClick = true;
                    mi.Tag = cd;
                    mi.IsChecked = cd.Show;
                    mi.Header = gvc.Header.ToString();
                    columnsVisibilityContextMenu.Items.Add(mi);
                }
            }
            monitorUI.btnColumns.ContextMenu = columnsVisibilityContextMenu;


            // A maximized window only gets its state back; otherwise size and position are
            // restored and the state is left unchanged.
            if (monitorUI.fParams.FState == (int)WindowState.Maximized)
                monitorUI.WindowState = (WindowState)fParams.FState;
            else
            {
                monitorUI.Width = fParams.FWidth;
                monitorUI.Height = fParams.FHeight;
                monitorUI.Top = fParams.FTop;
                monitorUI.Left = fParams.FLeft;
            }
        }

        /// <summary>
        /// Returns early until SetColumnsAndForm has built the menu. Hidden columns keep the width
        /// stored before they were hidden.
        /// </summary>
        public static void UpdateColWidthsMenuItems(MonitorUI monitorUI)
        {



            if (monitorUI.btnColumns.ContextMenu == null) return;
            foreach (MenuItem mi in monitorUI.btnColumns.ContextMenu.Items)
            {
                ColDefinition cd = (ColDefinition)mi.Tag;


                GridViewColumn gvc = ((GridView)monitorUI.lvCalls.View).Columns.FirstOrDefault(c => c.Header == Application.Current.FindResource(cd.ColumnId));
                if (gvc != null)
                {
                    mi.Header = gvc.Header.ToString();
                    if (gvc.Width != 0)
                    {
                        cd.Width = gvc.Width;
                        cd.WidthBeforeHide = cd.Width;
                    }
                }
            }
        }

        /// <summary>
        /// Reverse lookup in the merged dictionaries: returns the key of the first entry whose
        /// value's text equals value, or an empty string when value is empty or nothing matches.
        /// </summary>
        public static string GetResourceKey(string value)
        {
            string result = string.Empty;
            if (!string.IsNullOrEmpty(value))
            {
                Collection<ResourceDictionary> collection = Application.Current.Resources.MergedDictionaries;
                foreach (ResourceDictionary r in collection)
                {
                    foreach (System.Collections.DictionaryEntry i in r)
                        if (i.Value.ToString() == value)
                        {
                            result = i.Key.ToString();
                            return result;
                        }
                }
            }
            return result;
        }

        /// <summary>
        /// Returns null when no menu item has this header.
        /// </summary>
        public static ColDefinition GetColDefinitionFromMenuItem(MonitorUI monitorUI, string header)
        {
            ColDefinition resultCd = null;
            foreach (MenuItem mi in monitorUI.btnColumns.ContextMenu.Items)
            {
                if (mi.Header.ToString() == header)
                {
                    return (ColDefinition)mi.Tag;

                }

            }
            return resultCd;
        }

        /// <summary>
        /// Rebuilds the definitions in the grid's current order. A width of 0 saves as hidden, and
        /// WidthBeforeHide is taken from the menu, so every column header needs a menu item or the
        /// call throws. ActualWidth and ActualHeight record the rendered size.
        /// </summary>
        public static void SaveColumnsAndFormState(MonitorUI monitorUI)
        {
            List<ColDefinition> cols = new List<ColDefinition>();

            foreach (GridViewColumn c in ((GridView)monitorUI.lvCalls.View).Columns)
            {
                ColDefinition cd = new ColDefinition()
                {
                    Width = c.Width,
                    ColumnId = GetResourceKey(c.Header.ToString()),
                    Show = (c.Width == 0) ? false : true,
                    WidthBeforeHide = GetColDefinitionFromMenuItem(monitorUI, c.Header.ToString()).WidthBeforeHide,
                    CurrentIndex = ((GridView)monitorUI.lvCalls.View).Columns.IndexOf(c)
                };
                cols.Add(cd);

            }

            monitorUI.fParams.colDefinitions = cols;
            monitorUI.fParams.FWidth = monitorUI.ActualWidth;
            monitorUI.fParams.FHeight = monitorUI.ActualHeight;
            monitorUI.fParams.FTop = monitorUI.Top;
            monitorUI.fParams.FLeft = monitorUI.Left;
            monitorUI.fParams.FState = (int)monitorUI.WindowState;

            ObjectToXmlSerialization.SerializeObjSettings("coldefs.xml", monitorUI.fParams);
        }
    }
}
