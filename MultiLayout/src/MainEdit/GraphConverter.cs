/*
 * Converts layout data between the stored form in a GageTabItem and the editable Me* objects of
 * the main editor, and builds toolbox entries from the layout manager's UI modules. Stored tabs
 * keep only component IDs and rectangles in their Graphs. Module type and service container name
 * live in the shared gageTabItem.Components list, under the same ID. Loading joins the two by ID,
 * then picks the toolbox entry whose module runtime full name equals the stored Module string, so
 * the toolbox list must exist first. Saving deletes the old records for the replaced IDs and
 * appends fresh ones.
 */
using MultiLayout.UiModule;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using System.Windows.Media;

namespace MultiLayout.MainEdit
{
    public class GraphConverter
    {
        /// <summary>
        /// Returns one toolbox entry per module whose Type contains every flag set in
        /// componentType, in manager.UIModules order; with two combined flags, a module carrying
        /// only one of them is skipped.
        /// </summary>
        public static ObservableCollection<MeComponentType> GetToolboxItems(LanrotecLayoutManager manager, ComponentType componentType)
        {
            var items = new ObservableCollection<MeComponentType>();
            foreach (var module in manager.UIModules)
            {
                if (!module.Type.HasFlag(componentType))
                    continue;
                var item = new MeComponentType();
                item.Module = module;
                item.IsUnique = module.IsUnique;
                item.Header = module.Title;
                // A module without a Title is listed under its runtime class name.
                if (item.Header == null)
                    item.Header = module.GetType().Name;
                item.Background = new SolidColorBrush(Colors.Gray);
                items.Add(item);
            }
            return items;
        }
        public static ObservableCollection<MeGraphTabItem> GetMeGraphTabItems(GageTabItem gageTabItem, IEnumerable<MeComponentType> meComponentTypes)
        {
            var tabItems = gageTabItem.Items;
            var GraphTabItems = new ObservableCollection<MeGraphTabItem>();
            foreach (var graphTabItem in tabItems)
            {
                var tabItem = new MeGraphTabItem();
                tabItem.Title = graphTabItem.Header;
                tabItem.RefreshRC(graphTabItem.RowCount, graphTabItem.ColumnCount);
                // The ID is the hash code of the stored tab object, so it identifies the tab only
                // within this process run.
                tabItem.ID = graphTabItem.GetHashCode();
                // Copies only as many definitions as both sides have: with ColCnt 3 and two stored
                // definitions, index 2 stays as RefreshRC left it, and a null stored list copies
                // nothing.
                for (var i = 0; i < tabItem.ColCnt; i++)
                {
                    if (graphTabItem.ColumnDefinitions == null)
                        break;
                    if (graphTabItem.ColumnDefinitions.Count() <= i)
                        break;
                    tabItem.ColumnDefinitions[i] = graphTabItem.ColumnDefinitions[i];
                }
                for (var i = 0; i < tabItem.RowCnt; i++)
                {
                    if (graphTabItem.RowDefinitions == null)
                        break;
                    if (graphTabItem.RowDefinitions.Count() <= i)
                        break;
                    tabItem.RowDefinitions[i] = graphTabItem.RowDefinitions[i];
                }
                foreach (var graphComponent in graphTabItem.Graphs)
                {
                    // Type and service container come from the record with the graph's ID; the
                    // toolbox entry is matched by module runtime full name, and First throws if
                    // none matches.
                    var lanrotecComponent = gageTabItem.Components.Find(c => c.ID == graphComponent.ID);
                    var compType = meComponentTypes.First(ct => ct.Module.GetType().FullName == lanrotecComponent.Module);
                    var component = new MeGraphComponent();
                    component.ID = graphComponent.ID;
                    component.mItem = tabItem;
                    component.Rect = graphComponent.Rect;
                    component.Type = compType;
                    component.ServiceContainerName = lanrotecComponent.ServiceContainerName;
                    tabItem.Components.Add(component);
                }
                GraphTabItems.Add(tabItem);
            }
            return GraphTabItems;
        }
        public static void ToGraphTabItems(IEnumerable<MeGraphTabItem> meGraphTabItems, GageTabItem gageTabItem)
        {
            var items = gageTabItem.Items;
            // Deletes the records of every graph in the current stored tabs before Clear drops
            // those graphs; after Clear their IDs would be lost and the records would remain.
            // Records belonging to no graph are kept.
            if (gageTabItem.Components.Count() > 0)
            {
                foreach (var item in items)
                    gageTabItem.Components.RemoveAll(c => item.Graphs.Any(g => g.ID == c.ID));
            }
            items.Clear();
            foreach (var meItem in meGraphTabItems)
            {
                var item = new GraphTabItem();
                items.Add(item);
                item.Header = meItem.Title;
                item.RowCount = meItem.RowCnt;
                item.ColumnCount = meItem.ColCnt;
                item.ColumnDefinitions.AddRange(meItem.ColumnDefinitions);
                item.RowDefinitions.AddRange(meItem.RowDefinitions);

                foreach (var meCompopnent in meItem.Components)
                {
                    // ID 0 marks a never-saved component; its hash code becomes the ID and is
                    // written back to the editor object, so later saves reuse it.
                    if (meCompopnent.ID == 0)
                        meCompopnent.ID = meCompopnent.GetHashCode();
                    var graphComponent = new GraphComponent { ID = meCompopnent.ID, Rect = meCompopnent.Rect };
                    item.Graphs.Add(graphComponent);
                    var lanrotecComponent = new LanrotecComponent
                    {
                        ID = graphComponent.ID,
                        Module = meCompopnent.Type.Module.GetType().FullName,
                        ServiceContainerName = meCompopnent.ServiceContainerName
                    };
                    gageTabItem.Components.Add(lanrotecComponent);
                }
            }
        }
        /// <summary>
        /// Builds editor components for the given IDs in order, with the same record and
        /// module-name matching as the tab loading path.
        /// </summary>
        public static ObservableCollection<MeLanrotecComponent> GetMeLanrotecComponents(GageTabItem gageTabItem, IEnumerable<int> ids, IEnumerable<MeComponentType> meComponentTypes)
        {
            var lanrotecComponents = new ObservableCollection<MeLanrotecComponent>();
            foreach (var id in ids)
            {
                var lanrotecComponent = gageTabItem.Components.Find(c => c.ID == id);
                var compType = meComponentTypes.First(ct => ct.Module.GetType().FullName == lanrotecComponent.Module);
                var component = new MeLanrotecComponent();
                component.ID = id;
                component.Type = compType;
                component.ServiceContainerName = lanrotecComponent.ServiceContainerName;
                lanrotecComponents.Add(component);
            }
            return lanrotecComponents;
        }
        /// <summary>
        /// ids is both input and output: it selects the records to delete, then is refilled with
        /// the saved IDs. For example, ids [5, 7] and editor components with IDs 7 and 0 delete
        /// records 5 and 7 and leave ids as [7, hash of the new component].
        /// </summary>
        public static void ToLanrotecComponents(IEnumerable<MeLanrotecComponent> meLanrotecComponents, GageTabItem gageTabItem, List<int> ids)
        {
            if (gageTabItem.Components.Count() > 0)
            {
                gageTabItem.Components.RemoveAll(c => ids.Any(id => id == c.ID));
            }
            ids.Clear();
            foreach (var meCompopnent in meLanrotecComponents)
            {
                if (meCompopnent.ID == 0)
                    meCompopnent.ID = meCompopnent.GetHashCode();
                ids.Add(meCompopnent.ID);
                var lanrotecComponent = new LanrotecComponent
                {
                    ID = meCompopnent.ID,
                    Module = meCompopnent.Type.Module.GetType().FullName,
                    ServiceContainerName = meCompopnent.ServiceContainerName
                };
                gageTabItem.Components.Add(lanrotecComponent);
            }
        }
    }
    /// <summary>
    /// Editor component that also carries its placement rectangle within the tab.
    /// </summary>
    public class MeGraphComponent : MeLanrotecComponent
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private Rectangle _Rect;
        public MeGraphTabItem mItem;
        public Rectangle Rect
        {
            get { return _Rect; }
            set
            {
                // Equal values are skipped so bindings get no notification for an unchanged
                // rectangle.
                if (_Rect == value)
                    return;
                _Rect = value;
                OnPropertyChanged(nameof(Rect));
            }
        }
    }
}
