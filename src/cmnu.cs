/*
 * Builds the editor's WinForms main menu and keeps its items in step with the document. BuildMenu
 * creates each item as an OurMenuItem tagged with a command id. It hooks MenuClick to every
 * command item and MenuPopup to every top-level menu. When a top menu opens, MenuPopup walks its
 * items, recursing into submenus, and sets Enabled from HtsMenuEnable and Checked from
 * HtsMenuSelect. A click reaches MenuClick, which passes the id to HtsCommand; that switch routes
 * it to Hts methods reached through e, or to tern. The numeric style, paragraph and list codes
 * HtsCommand sends are the ones HtsMenuSelect reads back, so the two switches must change
 * together.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

using CalvoTia.TE;

namespace CalvoTia.HT

{
    class CMnu : COp
    {
    #region Menu Stuff ======
   
          internal CMnu (Htn Htn) : base (Htn)
          {
          }

          /// <summary>
          /// Builds the whole menu tree in display order. Each AddMenuItem call adds a leaf whose
          /// CmdId is what HtsCommand, HtsMenuEnable and HtsMenuSelect switch on. A new command
          /// needs a matching case in HtsCommand, or clicking it does nothing and HtsCommand
          /// returns false.
          /// </summary>
          public MainMenu BuildMenu ()
            {
            /*---------------------------------------------------------------
            ' Function to Return C# Menu
            '---------------------------------------------------------------*/

            MainMenu   Menu = new MainMenu ();
            // Mnu is reassigned for each new top menu, so the calls after it attach their items
            // under that menu.
            OurMenuItem   Mnu;

            // Every top menu comes from AddTopMenu, which hooks MenuPopup, so its items' enabled
            // and checked states are recomputed each time it opens.
            Mnu = AddTopMenu (Menu, "&File");
            AddMenuItem      ((MenuItem) Mnu, "&New...",         HTM_NEW);
            AddMenuItem      ((MenuItem) Mnu, "&Open...",        HTM_OPEN);
            AddMenuItem      ((MenuItem) Mnu, "&Save",           HTM_SAVE);
            AddMenuItem      ((MenuItem) Mnu, "&Save &As",       HTM_SAVE_AS);
            AddSeparator     ((MenuItem) Mnu);
            AddMenuItem      ((MenuItem) Mnu, "&Print...",          HTM_PRINT);
            AddMenuItem      ((MenuItem) Mnu, "Printer Setup...",   HTM_PRINT_OPTIONS);
            AddMenuItem      ((MenuItem) Mnu, "Printer Pre&view",   HTM_PRINT_PREVIEW);
            AddSeparator     ((MenuItem) Mnu);
            AddMenuItem      ((MenuItem) Mnu, "E&xit",           HTM_CLOSE);

            Mnu = AddTopMenu (Menu, "&Edit");
            AddMenuItem      ((MenuItem) Mnu, "&Cut",            HTM_CUT);
            AddMenuItem      ((MenuItem) Mnu, "Copy",            HTM_COPY);
            AddSeparator     ((MenuItem) Mnu);
            AddMenuItem      ((MenuItem) Mnu, "&Edit Link...",   HTM_EDIT_LINK);
            AddSeparator     ((MenuItem) Mnu);
            AddMenuItem      ((MenuItem) Mnu, "&Form Table...",  HTM_EDIT_FORM_ID);
            AddMenuItem      ((MenuItem) Mnu, "&Set Form Id...", HTM_SET_FORM_ID);
            AddSeparator     ((MenuItem) Mnu);
            AddMenuItem      ((MenuItem) Mnu, "&Horizontal Rule...", HTM_EDIT_RULE);
            AddSeparator     ((MenuItem) Mnu);
            AddMenuItem      ((MenuItem) Mnu, "&Add Selection Item...", HTM_ADD_SELECT_ITEM);
            AddMenuItem      ((MenuItem) Mnu, "&Delete Selection Item", HTM_DEL_SELECT_ITEM);

            Mnu = AddTopMenu (Menu, "&View");
            AddMenuItem      ((MenuItem) Mnu, "&Viewer",            HTM_VIEWER);
            AddMenuItem      ((MenuItem) Mnu, "&Editor",            HTM_EDITOR);
            AddSeparator     ((MenuItem) Mnu);
            AddMenuItem      ((MenuItem) Mnu, "&Fonts...",   HTM_FONTS);
            AddMenuItem      ((MenuItem) Mnu, "&Link...",    HTM_LINK);
            AddSeparator     ((MenuItem) Mnu);
            AddMenuItem      ((MenuItem) Mnu, "&Paragraph &Marker",   HTM_SHOW_PARA_MARK);
            AddMenuItem      ((MenuItem) Mnu, "&Hidden Text",         HTM_SHOW_HIDDEN);
            
            AddSeparator     ((MenuItem) Mnu);
            AddMenuItem      ((MenuItem) Mnu, "&Reformat",  HTM_REFORMAT);

            Mnu = AddTopMenu (Menu, "&Insert");
            AddMenuItem      ((MenuItem) Mnu, "&Picture...",             HTM_INSERT_PICT);
            AddMenuItem      ((MenuItem) Mnu, "&Link...",                HTM_INSERT_LINK);
            AddSeparator     ((MenuItem) Mnu);
            AddMenuItem      ((MenuItem) Mnu, "&Horizontal Rule",        HTM_INSERT_RULE);
            AddSeparator     ((MenuItem) Mnu);
            AddMenuItem      ((MenuItem) Mnu, "&Text Field...",          HTM_INSERT_TEXT_FIELD);
            AddMenuItem      ((MenuItem) Mnu, "&Button Field...",        HTM_INSERT_BUTTON_FIELD);
            AddMenuItem      ((MenuItem) Mnu, "&Image Field...",         HTM_INSERT_IMAGE_FIELD);
            AddMenuItem      ((MenuItem) Mnu, "&Selection Field...",     HTM_INSERT_SELECT_FIELD);

            Mnu = AddTopMenu (Menu, "&Style");
            AddMenuItem      ((MenuItem) Mnu, "&Normal Style",  HTM_CHAR_NORMAL);
            AddMenuItem      ((MenuItem) Mnu, "&Bold",          HTM_BOLD);
            AddMenuItem      ((MenuItem) Mnu, "&Italic",        HTM_ITALIC);
            AddMenuItem      ((MenuItem) Mnu, "&Underline",     HTM_ULINE);
            AddMenuItem      ((MenuItem) Mnu, "Su&perscript",   HTM_SUPSCR);
            AddMenuItem      ((MenuItem) Mnu, "Su&bscript",     HTM_SUBSCR);
            AddMenuItem      ((MenuItem) Mnu, "&Strike",        HTM_STRIKE);
            AddSeparator     ((MenuItem) Mnu);
            AddMenuItem      ((MenuItem) Mnu, "Font &Color...",HTM_FONT_COLOR);
            AddMenuItem      ((MenuItem) Mnu, "Font Si&ze...",  HTM_FONT_SIZE);

            Mnu = AddTopMenu (Menu, "&Paragraph");
            AddMenuItem      ((MenuItem) Mnu, "&Normal",  HTM_PARA_NORMAL);
            AddSeparator     ((MenuItem) Mnu);

            // Submenus from AddSubMenu carry CmdId 0 and no Popup handler. Their items are
            // refreshed through MenuPopup's recursion when the Paragraph menu opens.
            OurMenuItem      SubMnu = AddSubMenu ((MenuItem) Mnu, "&Align");
            AddMenuItem      ((MenuItem) SubMnu, "Left",    HTM_LEFT);
            AddMenuItem      ((MenuItem) SubMnu, "Right",   HTM_RIGHT);
            AddMenuItem      ((MenuItem) SubMnu, "Center",  HTM_CENTER);
            AddMenuItem      ((MenuItem) SubMnu, "Justify", HTM_JUSTIFY);

            SubMnu = AddSubMenu      ((MenuItem) Mnu, "&Header");
            AddMenuItem      ((MenuItem) SubMnu, "Header 1",   HTM_HDR1);
            AddMenuItem      ((MenuItem) SubMnu, "Header 2",   HTM_HDR2);
            AddMenuItem      ((MenuItem) SubMnu, "Header 3",   HTM_HDR3);
            AddMenuItem      ((MenuItem) SubMnu, "Header 4",   HTM_HDR4);
            AddMenuItem      ((MenuItem) SubMnu, "Header 5",   HTM_HDR5);
            AddMenuItem      ((MenuItem) SubMnu, "Header 6",   HTM_HDR6);
            AddMenuItem      ((MenuItem) SubMnu, "Header 7",   HTM_HDR7);

            SubMnu = AddSubMenu      ((MenuItem) Mnu, "&List");
            AddMenuItem      ((MenuItem) SubMnu, "Bulleted List",     HTM_LIST_UL);
            AddMenuItem      ((MenuItem) SubMnu, "Numbered List",     HTM_LIST_OL);
            AddMenuItem      ((MenuItem) SubMnu, "Definition Term",   HTM_LIST_DT);
            AddMenuItem      ((MenuItem) SubMnu, "Definition Description", HTM_LIST_DD);
            AddSeparator     ((MenuItem) SubMnu);
            AddMenuItem      ((MenuItem) SubMnu, "Level 1", HTM_LIST_LVL1);
            AddMenuItem      ((MenuItem) SubMnu, "Level 2", HTM_LIST_LVL2);
            AddMenuItem      ((MenuItem) SubMnu, "Level 3", HTM_LIST_LVL3);
            AddMenuItem      ((MenuItem) SubMnu, "Level 4", HTM_LIST_LVL4);
            AddMenuItem      ((MenuItem) SubMnu, "Level 5", HTM_LIST_LVL5);
            AddMenuItem      ((MenuItem) SubMnu, "Level 6", HTM_LIST_LVL6);
            AddMenuItem      ((MenuItem) SubMnu, "Level 7", HTM_LIST_LVL7);
            AddSeparator     ((MenuItem) SubMnu);
            AddMenuItem      ((MenuItem) SubMnu, "Begin List Item", HTM_NEW_LIST_ITEM);

            AddSeparator     ((MenuItem) Mnu);
            AddMenuItem      ((MenuItem) Mnu, "Preformatted",  HTM_PRE);

            AddMenuItem      ((MenuItem) Mnu, "Para Space", HTM_PARA_SPACE);

            AddSeparator     ((MenuItem) Mnu);
            AddMenuItem      ((MenuItem) Mnu, "Form", HTM_PARA_FORM);

            OurMenuItem      Tbl_Mnu = AddTopMenu (Menu, "&Table");
            AddMenuItem      ((MenuItem) Tbl_Mnu, "Create Table", HTM_TBL_CREATE);
            AddSeparator     ((MenuItem) Tbl_Mnu);
            AddMenuItem      ((MenuItem) Tbl_Mnu, "Insert Row",   HTM_TBL_INSERT_ROW);
            AddMenuItem      ((MenuItem) Tbl_Mnu, "Append Row",   HTM_TBL_APPEND_ROW);
            AddMenuItem      ((MenuItem) Tbl_Mnu, "Insert Column", HTM_TBL_INSERT_COL);
            AddMenuItem      ((MenuItem) Tbl_Mnu, "Append Column", HTM_TBL_APPEND_COL);
            AddSeparator     ((MenuItem) Tbl_Mnu);
            AddMenuItem      ((MenuItem) Tbl_Mnu, "Delete Row",   HTM_TBL_DELETE_ROW);
            AddMenuItem      ((MenuItem) Tbl_Mnu, "Delete Column", HTM_TBL_DELETE_COL);
            AddSeparator     ((MenuItem) Tbl_Mnu);
            AddMenuItem      ((MenuItem) Tbl_Mnu, "Cell Color", HTM_TBL_CELL_COLOR);
            AddMenuItem      ((MenuItem) Tbl_Mnu, "Set Cell Width Flag", HTM_TBL_CELL_WIDTH_FLAG);

            // The Other menu gets a Popup handler but no items, so MenuPopup finds nothing to
            // update when it opens.
            OurMenuItem      Other_Mnu = AddTopMenu (Menu, "&Other");

            return Menu;
            }

            /// <summary>
            /// Runs when a top menu opens, and again for each submenu through recursion. The cast
            /// assumes the sender was created as an OurMenuItem.
            /// </summary>
            internal void MenuPopup (Object sender, EventArgs ev)
            {
            /*-----------------------------------------------------------------------
            ' Function to Update Menu State (On/Off, check..)
            '------------------------------------------------------------------------*/

            OurMenuItem   Mnu = (OurMenuItem) sender;

            foreach (MenuItem Item in Mnu.MenuItems)
                {
                // Separators from AddSeparator are plain MenuItem objects with text "-". They must
                // be skipped before the OurMenuItem cast below, which would otherwise throw
                // InvalidCastException.
                if (Item.Text == "-") continue;

                OurMenuItem Hmnu = (OurMenuItem) Item;

                // An item with children is a submenu whose own CmdId is 0. Instead of asking for
                // its state, the method recurses to update its leaves; opening Paragraph, for
                // example, refreshes the Align, Header and List entries.
                if (Hmnu.MenuItems.Count > 0)
                   {
                   MenuPopup (Hmnu, ev);
                   continue;
                   }

                int   CmdId = Hmnu.CmdId;

                // Enabled and Checked are recomputed on every open rather than stored, so they
                // reflect the caret position and the read-only mode at that moment.
                Hmnu.Enabled = HtsMenuEnable (CmdId);
                Hmnu.Checked = HtsMenuSelect (CmdId);
                }

           }

          /// <summary>
          /// Shared Click handler for every command item; the CmdId stored at creation is the only
          /// link between an item and its action.
          /// </summary>
          internal void MenuClick (Object sender, EventArgs ev)
             {
             /*---------------------------------------------------
             ' Click Event Handler of Mnu Item
             '---------------------------------------------------*/
             int   CmdId = ((OurMenuItem) sender).CmdId;

             // CmdId 0 marks an item without a command, the value AddSubMenu assigns, and is
             // ignored. HtsCommand's boolean result is discarded here.
             if (CmdId != 0) HtsCommand (CmdId);
             }

          
          /// <summary>
          /// Top-level menus get a Popup handler but no Click handler, and keep the default CmdId
          /// of 0.
          /// </summary>
          internal OurMenuItem  AddTopMenu (MainMenu parent, String text)
          {
          /*---------------------------------------------------------------
          ' Function to Add Top Level Menu
          '---------------------------------------------------------------*/

          OurMenuItem     MyItem = new OurMenuItem ();

          MyItem.Popup += new EventHandler( this.MenuPopup );
          MyItem.Text = text;
          parent.MenuItems.Add (MyItem);

          return MyItem;
          }

        /// <summary>
        /// Creates a clickable top-level entry with no Popup handler, so MenuPopup never recomputes
        /// its own enabled or checked state.
        /// </summary>
        internal OurMenuItem AddTopMenuItem (MainMenu parent, String text, int CmdId)
           {
           /*---------------------------------------------------------------
           ' Function to Add Top Level Menu Item
           '---------------------------------------------------------------*/
           OurMenuItem     MyItem = new OurMenuItem ();

           MyItem.Click += new EventHandler( this.MenuClick );
           MyItem.Text   = text;
           MyItem.CmdId = CmdId;
           parent.MenuItems.Add (MyItem);

           return MyItem;
           }

          internal OurMenuItem  AddSubMenu (MenuItem parent, String text)
          {
          /*---------------------------------------------------------------
          ' Function to Add SubMenu
          '---------------------------------------------------------------*/

          OurMenuItem     MyItem = new OurMenuItem ();

          MyItem.Text = text;
          // CmdId 0 makes MenuClick ignore this entry. Its children are updated by MenuPopup's
          // recursion from the parent's Popup.
          MyItem.CmdId = 0;

          // A null parent is allowed: the item is still created and returned but attached nowhere.
          if (parent != null) parent.MenuItems.Add (MyItem);
          return MyItem;
          }

         internal void  AddMenuItem (MenuItem parent, String text, int CmdId)
                 {
         /*---------------------------------------------------------------
         ' Func to Add Menu Item to the Parent Menu
         '---------------------------------------------------------------*/

         OurMenuItem     MyItem = new OurMenuItem ();

         MyItem.Text    = text;
         MyItem.Click += new EventHandler( this.MenuClick );
         MyItem.CmdId = CmdId;
         // Main-menu leaves never display a shortcut.
         MyItem.ShowShortcut = false;

         if (parent != null) parent.MenuItems.Add (MyItem);
         }


         /// <summary>
         /// Context-menu variant of AddMenuItem, which can show a keyboard shortcut, unlike
         /// main-menu leaves.
         /// </summary>
         internal void  AddMenuItem (ContextMenu parent, String text, 
                            int CmdId, bool ShowShortcut, Shortcut shortcut)
         {
         /*---------------------------------------------------------------
         ' Func to Add Menu Item to the Parent Menu
         '---------------------------------------------------------------*/

         OurMenuItem     MyItem = new OurMenuItem ();

         MyItem.Text    = text;
         MyItem.Click += new EventHandler( this.MenuClick );
         MyItem.CmdId  = CmdId;

         MyItem.ShowShortcut = ShowShortcut;
         // Shortcut.None leaves the item's Shortcut property untouched rather than assigning it.
         if (shortcut != Shortcut.None)
             MyItem.Shortcut = shortcut;

         if (parent != null) parent.MenuItems.Add (MyItem);
         }

       /// <summary>
       /// Separators are plain MenuItem objects, not OurMenuItem, and MenuPopup recognizes them
       /// only by the text "-".
       /// </summary>
       internal void AddSeparator  (MenuItem parent)
       {
       MenuItem     MyItem = new MenuItem ("-");
       if (parent != null) parent.MenuItems.Add (MyItem);
       }

       internal void AddSeparator  (ContextMenu parent)
       {
       MenuItem     MyItem = new MenuItem ("-");
       if (parent != null) parent.MenuItems.Add (MyItem);
       }
    #endregion

    #region Commands =====

        /// <summary>
        /// Dispatches one command id to its action. It returns true when the id has a case and
        /// false for an unknown id. The result says nothing about whether the called action itself
        /// succeeded.
        /// </summary>
        public bool HtsCommand (int MenuId)
	{
	/*------------------------------------------------------------------
  	' Function to Handle Menu Commands
 	'------------------------------------------------------------------------*/
	
	Htn		TheHtn;
        String      NewUrl;

        switch (MenuId)
	   {
           case HTM_NEW :
		e.TopHtn.HtsNewFile ();    
           break;

	   case HTM_OPEN :
		e.TopHtn.HtsOpenFile ();
           break;

	   // Save and Save As both use e.FileName: Save calls HtsSave with 0, Save As calls HtsWrite
	   // with 2, and the resulting NewUrl is not used here.
	   case HTM_SAVE :
		e.TopHtn.HtsSave (0, e.FileName, out NewUrl);
	   break;

	   case HTM_SAVE_AS :
		e.TopHtn.HtsWrite (2, e.FileName, out NewUrl, false);
	   break;

   	case HTM_PRINT :
		tern.TerPrint (true);
	   break;

	   case HTM_PRINT_OPTIONS  :
		tern.TerCommand (645);    
	   break;

           case HTM_PRINT_PREVIEW  :
                tern.TerCommand (717);
           break;

	   case HTM_CLOSE :
		e.FireClose (e.FileName);    
	   break;

   	case HTM_FONT_COLOR :
          e.HtsSetFontDlg (-1);
	   break;
		
	   case HTM_LINK :
            e.HtsSetLinkInfoDlg ();    
	   break;

        case HTM_SHOW_HIDDEN :
            tern.TerCommand (692);    
        break;

        case HTM_SHOW_PARA_MARK :
            tern.TerCommand (686);    
        break;

        case HTM_REFORMAT :
		    e.TopHtn.HtsReformat ();    
        break;
		
       // Switching to the viewer only acts when not already in view mode; otherwise this case does
       // nothing.
       case HTM_VIEWER :
          TheHtn = e.TopHtn;
          if (!e.InViewMode)
             {
             // The prompt appears only when the document reports modifications and the False test
             // on HtsFlags & 64 holds. Answering No leaves edit mode as it is; Yes, or no prompt
             // at all, goes on to make the document read-only.
             if (TheHtn.HtsModified  () && False(TheHtn.HtsFlags & 64) &&
                 DialogResult.No == ShowMessage ("File Modified. A Hyperlink Jump in the Viewer Mode may Lose the Modifications. Do You Still Wish to Switch to the Viewer Mode?", "", MessageBoxButtons.YesNo))  
                {
                break;
                }
             // HTM_EDITOR below undoes this with the same two calls, read-only flag first and then
             // HtsReformat.
             TheHtn.HtsSetReadOnly (true);
             TheHtn.HtsReformat ();
             }
        break;

       case HTM_EDITOR :
          TheHtn = e.TopHtn;
          if (e.InViewMode)
             {
             TheHtn.HtsSetReadOnly (false);
             TheHtn.HtsReformat ();
             }
        break;

       case HTM_EDIT_LINK :
           e.HtsUpdateLink (null, null, true);               
       break;

       case HTM_EDIT_FORM_ID :
           e.HtsEditFormId (false, 0, 0, null, true);
       break;

       case HTM_SET_FORM_ID :
            e.HtsSetFormId (-1);
       break;

       case HTM_EDIT_RULE :
           e.HtsEditRule (0, 0, 0, true);
       break;

       case HTM_ADD_SELECT_ITEM :
           e.HtsAddSelectionItem (-1, null, null, true, true);
       break;

       case HTM_DEL_SELECT_ITEM :
           e.HtsDelSelectionItem (-1);               
       break;

	  case HTM_FONT_SIZE :     
          e.HtsSetFontSize (0, true, true);
		break;

       case HTM_INSERT_RULE :
           e.HtsInsertRule (true);
       break;

       // Picture and Image Field both call HtsInsertPicture and differ only in the fourth
       // argument: false for a picture, true for an image field.
       case HTM_INSERT_PICT :
           e.HtsInsertPicture (null, 0, false, false, true);               
       break;

       case HTM_INSERT_LINK :
           e.HtsInsertLink (null, null, null, null, false, true);
       break;

       case HTM_INSERT_TEXT_FIELD :
           e.HtsInsertTextField (null, 0, 0, 0, 0, null, true);               
       break;

       case HTM_INSERT_BUTTON_FIELD :
           e.HtsInsertButtonField (null, 0, false, null, true);
       break;

       case HTM_INSERT_IMAGE_FIELD :
           e.HtsInsertPicture (null, 0, false, true, true);               
       break;

       case HTM_INSERT_SELECT_FIELD :
           e.HtsInsertSelectField (null, false, 0, true);
       break;

       case HTM_FONTS :
            tern.TerCommand (654);               
       break;

  		case HTM_CHAR_NORMAL  :
  		    // Normal style passes 319 with false. The other style cases pass a single bit with
  		    // true, and those bits match the Style tests in HtsMenuSelect; bold, for example,
  		    // sends 2 and is checked when Style & 2 is set.
  		    tern.SetTerCharStyle (319, false, true);
  		break;

  		case HTM_BOLD :
  		    tern.SetTerCharStyle (2, true, true);
  		break;

  		case HTM_ITALIC :
            tern.SetTerCharStyle (4, true, true);
  		break;

  		case HTM_ULINE :
            tern.SetTerCharStyle (1, true, true);
  		break;
  		
  		case HTM_SUPSCR :
            tern.SetTerCharStyle (16, true, true);
  		break;

  		case HTM_SUBSCR :
            tern.SetTerCharStyle (32, true, true);
  		break;
  		
  		case HTM_STRIKE :
            tern.SetTerCharStyle (8, true, true);
  		break;

  		case HTM_PARA_NORMAL :  
  		    e.HtsParaNormal (true);
  		break;

  		case HTM_CENTER :
            // Center 1, right 2 and justify 2048 are the ParaLineType bits HtsMenuSelect tests.
            // Left sends 1024, but HtsMenuSelect checks Left whenever none of the other three bits
            // is set.
            tern.SetTerParaFmt (1, true, true);
  		break;

  		case HTM_LEFT :
            tern.SetTerParaFmt (1024, true, true);
  		break;

  		case HTM_RIGHT :
            tern.SetTerParaFmt (2, true, true);
  		break;

  		case HTM_JUSTIFY :
            tern.SetTerParaFmt (2048, true, true);
  		break;

        // Header level n is passed straight through, and HtsMenuSelect checks HDRn when HdrLevel
        // equals n.
        case HTM_HDR1 :
            e.HtsSetHeader (1, true);
  		break;

        case HTM_HDR2 :
            e.HtsSetHeader (2, true);
  		break;

  		case HTM_HDR3 :
            e.HtsSetHeader (3, true);
  		break;

  		case HTM_HDR4 :
            e.HtsSetHeader (4, true);   	
  		break;

  		case HTM_HDR5 :
            e.HtsSetHeader (5, true);
  		break;

  		case HTM_HDR6 :
            e.HtsSetHeader (6, true);   	
  		break;

  		case HTM_HDR7 :
            e.HtsSetHeader (7, true);   	
  		break;

        // The list type and level sent here are what HtsMenuSelect compares. Numbered sends type 1
        // and is checked when ListType is 1; Level 3 sends 3 as the second argument and is checked
        // when ListLevel is 3.
        case HTM_LIST_OL :
            e.HtsSetList (1, 0, 0, true);
  		break;

  		case HTM_LIST_UL :  	
            e.HtsSetList (2, 0, 0, true);
  		break;

        case HTM_LIST_LVL1 :
            e.HtsSetList (0, 1, 0, true);
  		break;

  		case HTM_LIST_LVL2 :
            e.HtsSetList (0, 2, 0, true);
  		break;

  		case HTM_LIST_LVL3 :
            e.HtsSetList (0, 3, 0, true);
  		break;

  		case HTM_LIST_LVL4 :
            e.HtsSetList (0, 4, 0, true);
  		break;

  		case HTM_LIST_LVL5 :
            e.HtsSetList (0, 5, 0, true);
  		break;

  		case HTM_LIST_LVL6 :
            e.HtsSetList (0, 6, 0, true);
  		break;

  		case HTM_LIST_LVL7 :
            e.HtsSetList (0, 7, 0, true);
  		break;

  		// Definition term and description share type 5 and differ in the third argument.
  		// HtsMenuSelect tells them apart by ParaFmt bit 16384, which checks the term.
  		case HTM_LIST_DT :
            e.HtsSetList (5, 0, 1, true);
  		break;

  		case HTM_LIST_DD :
            e.HtsSetList (5, 0, 2, true);
  		break;

  		case HTM_NEW_LIST_ITEM :
            e.HtsSetList (0, 0, 0, true);
  		break;

  		// Preformatted sends misc type 4, the MiscType value HtsMenuSelect checks for HTM_PRE.
  		case HTM_PRE :
            e.HtsSetMiscParaType (4, true);
  		break;

        case HTM_PARA_FORM :
            // Form and Para Space toggle: the current checked state from HtsMenuSelect is negated,
            // so a checked item is turned off and an unchecked one on.
            e.HtsSetForm (!HtsMenuSelect(HTM_PARA_FORM), true);
  		break;

    	case HTM_PARA_SPACE :
            e.HtsSetParaSpace (!HtsMenuSelect(HTM_PARA_SPACE), true);    
  		break;

         case HTM_TBL_CREATE :
             tern.TerCreateTable (-1, -1, true);               
         break;

  		case HTM_TBL_INSERT_ROW :
             tern.TerInsertTableRow (true, true);
  		break;

  		case HTM_TBL_APPEND_ROW :
            tern.TerInsertTableRow (false, true);
  		break;

  		case HTM_TBL_INSERT_COL :
            // Insert and append differ only in the first argument, true for insert, for both
            // columns and rows.
            tern.TerInsertTableCol (true,  true, true);
  		break;

  		case HTM_TBL_APPEND_COL :
            tern.TerInsertTableCol (false, true, true);
  		break;

  		case HTM_TBL_DELETE_ROW :
            tern.TerDeleteCells (3, true);
  		break;

  		case HTM_TBL_DELETE_COL :
            tern.TerDeleteCells (2, true);
  		break;

  		case HTM_TBL_CELL_WIDTH_FLAG :
            tern.TerHtmlCellWidthFlag (0, 0, true);    
  		break;

  		case HTM_TBL_CELL_COLOR :
            tern.TerCellColor (0, tc.CLR_BLACK, true);    
  		break;

      // Cut and Copy send 628 and 629, the same ids HtsMenuEnable passes to TerMenuEnable to
      // decide whether they are enabled. Print preview pairs 717 the same way.
      case HTM_CUT :
          tern.TerCommand (628);    
        break;

      case HTM_COPY :
          tern.TerCommand (629);    
        break;

       // Any id without a case returns false; every handled id returns true below, whatever the
       // called method did.
       default :
		return false;
	   }  // switch

     return true;
     }

      /// <summary>
      /// Decides Enabled for a command id. Ids whose numeric value lies from HTM_HDR1 to
      /// HTM_TBL_CELL_COLOR are treated as editing commands and tested against the caret's line,
      /// paragraph and font; all others take the else branch. Any id that no test decides ends up
      /// enabled.
      /// </summary>
      public bool HtsMenuEnable (int MenuId)
		{
		/*---------------------------------------------------------------------
		' Function to Return State of Menu (Grayed etc.)
		'--------------------------------------------------------------------*/
		     int          CurFont, FieldId;
		     tc.StrTerField      Tf;

         // Read-only mode disables every id in the editing range before any caret query is made.
         // In the else branch it decides whether Fonts and Link are offered.
         bool      ReadOnly = tern.TerGetReadOnly ();

     	 if (MenuId >= HTM_HDR1 && MenuId <= HTM_TBL_CELL_COLOR )
         {
		 if (ReadOnly) return false;

		     // If the caret state can't be read, every editing command is disabled.
		     if (!tern.GetTerFields (out Tf))
		        return false;

            int     Flg;
            int     Width, CellSpacing, CellPadding, RowLoc, DispX;
            int     Border;
            int     XPos;
            int     ImgIndex;
            int     ParaLineType, ListType, ListLevel, ParaFmt, ParaSpaceDy;

            // The line query supplies Flg and RowLoc. The paragraph query then overwrites Width,
            // DispX, XPos, ImgIndex, Border and CellPadding, so only its values of those survive,
            // along with ParaFmt and ParaSpaceDy.
            tern.TerGetLineInfo (Tf.CurLine, out Width, out RowLoc, out DispX, out XPos,
                out ImgIndex, out Border, out Flg, out CellPadding);

            tern.TerGetParaInfo (Tf.CurLine, out ListType, out ListLevel,
                                 out CellPadding, out CellSpacing, out Border,
                                 out ParaFmt, out Width, out DispX, out XPos,
                                 out ParaLineType, out ParaSpaceDy, out ImgIndex);

		    // Of the font info, Ft is what the link tests below use.
		    CurFont = tern.TerGetEffectiveFont ();
		    String  Name;
		    int     Size, Ft;

		    tern.GetFontInfo (CurFont, out Name, out Size, out Ft);

	        // FieldId is taken from the font at the caret position, Tf.CurLine and Tf.CurCol, and
	        // feeds the link tests below.
	        FieldId = tern.TerGetFontFieldId (tern.TerGetCurFont (Tf.CurLine, Tf.CurCol));

		    // there is special condition under which only some menu items are enabled
		    if ((Flg & 256) != 0)
		       {

                  // Ids that pass this filter are not enabled yet. They still go through the tests
                  // below, where HTM_EDIT_RULE then becomes true and the table commands depend on
                  // RowLoc.
                  if (MenuId != HTM_EDIT_RULE  && MenuId != HTM_EDIT_FORM_ID &&
          			  MenuId != HTM_EDIT_FORM_ID && MenuId != HTM_TBL_APPEND_ROW &&
                      MenuId != HTM_TBL_APPEND_COL && MenuId != HTM_TBL_INSERT_ROW &&
	        		  MenuId != HTM_TBL_INSERT_COL && MenuId != HTM_TBL_DELETE_ROW &&
		        	  MenuId != HTM_TBL_DELETE_COL &&
                      MenuId != HTM_TBL_CELL_WIDTH_FLAG)
                          return false;
             }

               switch (MenuId)
               {
        	    // These raw ids and HTM_FONT_SIZE are enabled only while Tf.HilightType is 2, and
        	    // they return here either way.
        	    case 12148 :
            	case 12149 :
        	    case 12150 :
        	    case 12151 :
        	    case 12152 :
        	    case 12122 :
           	    case HTM_FONT_SIZE:
                    if (Tf.HilightType == 2)
                       return true;

                    return false;
                }

		     // Edit Rule is enabled only when line flag bit 256 is set, the same condition that
		     // restricts the other commands above.
		     if (MenuId == HTM_EDIT_RULE)
                return (Flg & 256) != 0;

             // Insert Link and Edit Link use exactly opposite conditions, so at any caret position
             // exactly one is enabled. With Ft & 16448 equal to 0 and FieldId 5, Insert is on and
             // Edit is off.
             if (MenuId == HTM_INSERT_LINK) 	  		     	// can't modify a link display
                return ((Ft & 16448) == 0 && FieldId != 14);

		     if (MenuId == HTM_EDIT_LINK)
		        return ((Ft & 16448) != 0 || FieldId == 14);

		     // Set Form Id requires ParaFmt bit 4096, the bit HtsMenuSelect uses to check the Form
		     // item.
		     if (MenuId == HTM_SET_FORM_ID)
                return (ParaFmt & 4096) != 0;

    		 switch (MenuId)
    		 {
	    		case HTM_INSERT_TEXT_FIELD : 
				case HTM_INSERT_BUTTON_FIELD : 
	    		case HTM_INSERT_IMAGE_FIELD : 
    	   		case HTM_INSERT_SELECT_FIELD : 
                    return CanInsertField (false);
            }

		     if (MenuId == HTM_ADD_SELECT_ITEM || MenuId == HTM_DEL_SELECT_ITEM)
                {
			   int f;

			    // Finds the first field whose control has focus. If none does, f ends equal to
			    // TotalFields and both selection commands are disabled.
			    for (f=0;  f<e.TotalFields;  f++)
		    		if (e.InField[f].ctl != null && e.InField [f].ctl.Focused)
			    	    break;

			    // Only a focused field of type 9 qualifies. Adding is always allowed there;
			    // deleting also needs iData of 0 or more.
			    if (f < e.TotalFields && e.InField[f].type == 9)
			       {
			       if (MenuId == HTM_ADD_SELECT_ITEM)
				      return true;

			       if (e.InField[f].iData >= 0) // at least one item should be selected
                      return true;
                   else
                      return false;
			       }

 			   return false;
                }

		     // Create Table is enabled in edit mode once the earlier tests have not returned.
		     if (MenuId == HTM_TBL_CREATE)   return true;

             // With RowLoc 0 from the line query, all eight table commands listed here, cell color
             // included, are disabled.
             switch (MenuId)
             {
                case HTM_TBL_APPEND_COL :
                case HTM_TBL_INSERT_COL :
                case HTM_TBL_APPEND_ROW :
                case HTM_TBL_INSERT_ROW :
                case HTM_TBL_DELETE_ROW :
                case HTM_TBL_DELETE_COL :
                case HTM_TBL_CELL_WIDTH_FLAG :
                case HTM_TBL_CELL_COLOR :
                    return (RowLoc > 0);
             }

	     	// Cut: if record(s) selecetd, enabled
		  	if (MenuId == HTM_CUT)
                return tern.TerMenuEnable (628) == 0;

		  	// Para Space uses ParaSpaceEnabled on ParaFmt, the same check HtsMenuSelect requires
		  	// before showing it checked.
		  	if (MenuId == HTM_PARA_SPACE)
                return ParaSpaceEnabled (ParaFmt);

            }    // HTM_HDR1 <= MenuId <= HTM_TBL_CELL_COLOR
            else
            {
            // In edit mode Fonts and Link are disabled; in read-only mode they fall through and
            // stay enabled.
            if (!ReadOnly) // in editor mode
        	    {
                   if (MenuId == HTM_FONTS || MenuId == HTM_LINK)
                      return false;
 		        }

              // TerMenuEnable reports the enabled state as 0, so Copy, Cut and print preview all
              // compare against 0.
              if (MenuId == HTM_COPY)
                     return tern.TerMenuEnable (629) == 0;

               if (MenuId == HTM_PRINT_PREVIEW)
                  return (tern.TerMenuEnable (717) == 0);
 		}
		  // Any id not decided above ends up enabled, including editing ids with no specific test
		  // while the document is writable.
		  return true;
		  }

        /// <summary>
        /// Decides Checked for a command id from the caret's character style, field id and
        /// paragraph attributes. Any failed query leaves the item unchecked.
        /// </summary>
        public bool HtsMenuSelect (int MenuId)
	   {
	   int	         Font, ParaLineType, FieldId, ListType, Style, HdrLevel;
	   int           ListLevel, Mask, ParaFmt, MiscType;
       Rectangle     rc;
       tc.StrTerField       Tf;

       // Print preview is answered before any caret query; it is checked when TerMenuSelect(717)
       // returns 8.
       if (MenuId == HTM_PRINT_PREVIEW)
           return tern.TerMenuSelect (717) == 8;


       Font    = tern.TerGetEffectiveFont ();
       // Style bits and FieldId come from TerGetPictInfo called with the effective font number.
       // Mask serves as a throwaway out target here and in the paragraph query below.
       tern.TerGetPictInfo (Font, out Style, out rc, out Mask, out FieldId);

	   // HtsGetParaAttrib supplies HdrLevel, ListType, ListLevel and MiscType; if it fails,
	   // nothing is checked.
	   if (e.HtsGetParaAttrib (out HdrLevel, out ListType, out ListLevel, out ParaFmt, out MiscType) != true)      return false;

       if (tern.GetTerFields (out Tf) != true) return false;

       // This call overwrites the ParaFmt from HtsGetParaAttrib, so the ParaFmt tests below use
       // the line's paragraph info. ParaLineType comes from its last out parameter.
       if (tern.TerGetParaInfo (Tf.CurLine, out Mask, out Mask, out Mask, out Mask, out Mask,
                     out ParaFmt, out Mask, out Mask, out Mask, out Mask, out Mask,
                     out ParaLineType)  != true) return false;

    	switch (MenuId)
	   	{
		// Paragraph marks and hidden text reflect the Tf flags, which HtsCommand toggles through
		// TerCommand 686 and 692.
		case HTM_SHOW_PARA_MARK :
			return Tf.ShowParaMark;

		case HTM_SHOW_HIDDEN :
			return Tf.ShowHiddenText;

		// Viewer and Editor are checked as opposites of HtsInViewMode, so exactly one of them
		// shows checked once the queries above succeed.
		case HTM_VIEWER :
			return e.HtsInViewMode ();

		case HTM_EDITOR :
			return !(e.HtsInViewMode ());

		case HTM_BOLD :
            return (Style & 2) != 0;

        case HTM_ITALIC :
            return (Style & 4) != 0;

        case HTM_ULINE :
            return (Style & 1) != 0;

        case HTM_SUPSCR :
            return (Style & 16) != 0;

        case HTM_SUBSCR :
            return (Style & 32) != 0;

        case HTM_STRIKE :
            return (Style & 8) != 0;

		case HTM_EXAMPLE :
			return (FieldId == 13);		

		case HTM_KBD :
			return (FieldId == 15);		

		case HTM_SAMP :
			return (FieldId == 16);			

		case HTM_VAR :            
			return (FieldId == 14);			

		case HTM_TT :
			return (FieldId == 19);			

		case HTM_PARA_NORMAL :
			return (HdrLevel == 0 && ListType == 0 && MiscType == 0);			

		case HTM_RIGHT :
            return (ParaLineType & 2) != 0;

		case HTM_CENTER :
            return (ParaLineType & 1) != 0;

		case HTM_JUSTIFY :
            return (ParaLineType & 2048) != 0;

		// Left has no bit of its own here. ParaLineType 1024 gives 1024 & 2051 == 0, so Left is
		// checked, while 2048 checks Justify instead.
		case HTM_LEFT :
   		    return (ParaLineType & (2 | 1 | 2048) ) == 0;

		// Para Space shows checked only when Tf has space before or after, and ParaSpaceEnabled
		// also allows it for the paragraph.
		case HTM_PARA_SPACE :
			return ((Tf.ParaSpaceBefore > 0 || Tf.ParaSpaceAfter > 0) &&
                 ParaSpaceEnabled (ParaFmt));			

		case HTM_HDR1 :
			return (HdrLevel == 1);			

		case HTM_HDR2 :
			return (HdrLevel == 2);			

		case HTM_HDR3 :
			return (HdrLevel == 3);			

		case HTM_HDR4 :
			return (HdrLevel == 4);			

		case HTM_HDR5 :
			return (HdrLevel == 5);			

		case HTM_HDR6 :
			return (HdrLevel == 6);			

		case HTM_HDR7 :
			return (HdrLevel == 7);			

		case HTM_LIST_OL :
			return (ListType == 1);			

		case HTM_LIST_UL :
			return (ListType == 2);			

		case HTM_LIST_DT :
			return (ListType == 5 && 
			       (ParaFmt & 16384) != 0);		

		case HTM_LIST_DD :
   			return (ListType == 5 && 
			        (ParaFmt & 16384) == 0);			

		case HTM_LIST_LVL1 :
			return (ListLevel == 1);			

		case HTM_LIST_LVL2 :
			return (ListLevel == 2);			

		case HTM_LIST_LVL3 :
			return (ListLevel == 3);			

		case HTM_LIST_LVL4 :
			return (ListLevel == 4);			

		case HTM_LIST_LVL5 :
			return (ListLevel == 5);			

		case HTM_LIST_LVL6 :
			return (ListLevel == 6);			

		case HTM_LIST_LVL7 :
			return (ListLevel == 7);			

		// Begin List Item compares ParaFmt for equality, not a bit: 8192 checks it, but 8192 |
		// 4096 does not.
		case HTM_NEW_LIST_ITEM :
			return (ParaFmt == 8192);			

		case HTM_BLOCKQUOTE :
			return (MiscType == 1);		

		case HTM_ADDRESS :
			return (MiscType == 2);			

		case HTM_PRE :
			return (MiscType == 4);			

		// Form is checked from ParaFmt bit 4096, and HtsCommand negates this state to toggle it.
		case HTM_PARA_FORM :
   	 		return (ParaFmt & 4096) != 0;			
		}
	  // Ids with no case here report unchecked, including commands such as Save that HtsCommand
	  // handles.
	  return false;
      }
    #endregion
   }

    /// <summary>
    /// MenuItem that carries the command id MenuClick and MenuPopup read.
    /// </summary>
    internal class OurMenuItem : MenuItem
    {
        /// <summary>
        /// 0 means no command: top menus keep it by default and submenus set it explicitly.
        /// </summary>
        internal int CmdId;
    }
 }
