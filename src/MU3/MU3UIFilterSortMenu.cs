/*
 * Builds a menu with a filter button, a sort button and a sort-order toggle, all spawned from
 * prefabs in Start. Awake sets the defaults; anything set on Filter, Sort or SortOrder before
 * Start runs then decides the toggle state and both labels. Clicking filter or sort opens one
 * dialog under transDialog_, disables the three controls and sends OnState(0). The dialog's finish
 * callback clears dialog_, re-enables the controls, sends OnState(1), normalises the selection,
 * and calls OnUpdate only when the stored value actually changed.
 */
using UnityEngine;
using TMPro;
using CardMaker.Common;
using System;
using CardMaker.MU3.DataStudio;

namespace CardMaker.MU3
{
  //--------------------------------------------------------------------------------------------------------------------//
  public class MU3UIFilterSortMenu : MonoBehaviour
  {
    /// <summary>
    /// Passed to OnUpdate to say which of Filter, Sort or SortOrder changed.
    /// </summary>
    public enum Type { Filter, Sort, SortOrder }
    public enum State { DialogOpen, DialogClosed }  // What OnState sends: 0 while a dialog is open, 1 after it closes
    /// <summary>
    /// Label shown when Filter is -1 or matches no school ID.
    /// </summary>
    public const string InvalidStringFilter = "絞り込みなし";
    /// <summary>
    /// This is the same string as SortType_Names[0], so the Sort == 0 branches show the same text
    /// as indexing the array with 0.
    /// </summary>
    public readonly static string InvalidStringSort = MU3Static.SortType_Names[0];

    //--------------------------------------------------------------------------------------------------------------------//
    public Action<MU3UIFilterSortMenu,Type> OnUpdate { private get; set; }
    public Action<int> OnState  { private get; set; }
    /// <summary>
    /// Filter holds a school ID, with -1 meaning no filter; Sort indexes MU3Static.SortType_Names;
    /// SortOrder is 1 when the toggle is on, otherwise 0.
    /// </summary>
    public int Filter { get; set; }
    public int Sort { get; set; }
    public int SortOrder { get; set; }

    //--------------------------------------------------------------------------------------------------------------------//
    public void disableUI()
    {
      buttonFilter_.Enable = false;
      buttonSort_.Enable = false;
      toggleOrder_.Enable = false;
    }

    //--------------------------------------------------------------------------------------------------------------------//
    void Awake()
    {
      // Awake runs before Start, so values set between them override these defaults.
      Filter = -1;
      Sort = 0;
      SortOrder = 0;
    }

    void Start()
    {
      buttonFilter_ = CardMaker.Common.Utility.Instantiate( prefabFiltertSortButton_, transFilterButton_ ).GetComponent<MU3UIFilterSortButton>();
      buttonSort_ = CardMaker.Common.Utility.Instantiate( prefabFiltertSortButton_, transSortButton_ ).GetComponent<MU3UIFilterSortButton>();
      toggleOrder_ = CardMaker.Common.Utility.Instantiate( prefabToggleButton_, transOrderToggle_ ).GetComponent<MU3UIToggleButton>();
      // The toggle starts on only when SortOrder is 1.
      toggleOrder_.init(SortOrder == 1);

      buttonFilter_.OnClick = onClickFilter;
      buttonSort_.OnClick = onClickSort;
      toggleOrder_.OnClick = onClickOrder;

      buttonFilter_.Type = MU3UIFilterSortButton.ButtonType.Filter;
      buttonSort_.Type = MU3UIFilterSortButton.ButtonType.Sort;

      // Looks for a school whose ID equals Filter. With the default of -1, or an unknown ID, the
      // search fails and the no-filter label is used.
      var hasFoundFilter = false;
      foreach( var school in MU3Context.Instance.User.Schools )
      {
        if( school.GetID() == Filter )
        {
          textFilter_.text = school.str;
          hasFoundFilter = true;
          break;
        }
      }

      if( !hasFoundFilter ) textFilter_.text = InvalidStringFilter;

      // Sort is not range-checked here, so any value set before Start must be a valid index into
      // SortType_Names.
      if(Sort == 0) textSort_.text = InvalidStringSort;
      else textSort_.text = MU3Static.SortType_Names[Sort];
    }

    //--------------------------------------------------------------------------------------------------------------------//
    void onClickFilter( MU3UIButton button )
    {
      // Only one dialog can exist at a time; further clicks are ignored while dialog_ is set.
      if( dialog_ ) return;

      dialog_ = CardMaker.Common.Utility.Instantiate( prefabFilterDialog_, transDialog_ );
      MU3UIFilterDialog dialog = dialog_.GetComponent<MU3UIFilterDialog>();
      dialog.initialize( Filter, MU3Context.Instance.User.Schools );
      dialog.OnFinish = onFinishFilterDialog;
      if( OnState != null ){
        OnState( 0 );
      }

      enableUI( false );
    }

    void onClickSort( MU3UIButton button )
    {
      if( dialog_ ) return;

      dialog_ = CardMaker.Common.Utility.Instantiate( prefabSortDialog_, transDialog_ );
      MU3UISortDialog dialog = dialog_.GetComponent<MU3UISortDialog>();
      dialog.initialize( Sort );
      dialog.OnFinish = onFinishSortDialog;
      if( OnState != null ){
        OnState( 0 );
      }

      enableUI( false );
    }

    /// <summary>
    /// SortOrder is updated even while a dialog is open, but then no OnState or OnUpdate is sent.
    /// </summary>
    void onClickOrder( MU3UIToggleButton toggle )
    {
      SortOrder = toggle.On ? 1 : 0;

      if( dialog_ ) return;
      if( OnState != null ){
        // Sends 1 even though no dialog was opened or closed.
        OnState( 1 );
      }
      if( OnUpdate != null )
      {
        OnUpdate( this, Type.SortOrder );
      }
    }

    //--------------------------------------------------------------------------------------------------------------------//
    void onFinishFilterDialog( int selected )
    {
      // Cleared first so the filter and sort buttons can open a new dialog.
      dialog_ = null;

      enableUI( true );
      if( OnState != null ){
        OnState( 1 );
      }

      // An ID with no matching school collapses to -1. For example, if the ID is unknown and
      // Filter is already -1, the method returns without calling OnUpdate.
      var index = MU3Context.Instance.User.findSchool( selected );
      if( index < 0 ) selected = -1;
      if( Filter == selected ) return;

      Filter = selected;
      if( Filter == -1 ) textFilter_.text = InvalidStringFilter;
      else textFilter_.text = MU3Context.Instance.User.Schools[index].str;

      if( OnUpdate != null )
      {
        OnUpdate( this, Type.Filter );
      }
    }

    void onFinishSortDialog( int selected )
    {
      dialog_ = null;

      // Clamps the selection to 0..6. For example, 9 or -1 becomes 0, so the label shows
      // SortType_Names[0]. This bound must stay within the length of SortType_Names, because Sort
      // indexes it.
      if( selected < 0 || 6 < selected ) selected = 0;
      enableUI( true );
      if( OnState != null ){
        OnState( 1 );
      }
      // An unchanged selection still re-enables the UI and sends OnState(1), but not OnUpdate.
      if( Sort == selected ) return;

      Sort = selected;
      if(Sort == 0) textSort_.text = InvalidStringSort;
      else textSort_.text = MU3Static.SortType_Names[Sort];

      if( OnUpdate != null )
      {
        OnUpdate( this, Type.Sort );
      }
    }

    //--------------------------------------------------------------------------------------------------------------------//
    void enableUI( bool enable )
    {
      buttonFilter_.Enable = enable;
      buttonSort_.Enable = enable;
      toggleOrder_.Enable = enable;
      if( enable )
      {
        toggleOrder_.AnimatorState = toggleOrder_.On ? 1 : 0;
      }
      else
      {
        toggleOrder_.AnimatorState = 2;
      }
    }

    //--------------------------------------------------------------------------------------------------------------------//
    [SerializeField] GameObject prefabFiltertSortButton_;
    [SerializeField] GameObject prefabToggleButton_;
    [SerializeField] GameObject prefabFilterDialog_;
    [SerializeField] GameObject prefabSortDialog_;
    [SerializeField] Transform transFilterButton_;
    [SerializeField] Transform transSortButton_;
    [SerializeField] Transform transOrderToggle_;
    [SerializeField] Transform transDialog_;
    [SerializeField] TextMeshProUGUI textFilter_;
    [SerializeField] TextMeshProUGUI textSort_;
    MU3UIFilterSortButton buttonFilter_;
    MU3UIFilterSortButton buttonSort_;
    MU3UIToggleButton toggleOrder_;
    /// <summary>
    /// Non-null while a filter or sort dialog is open; the finish callbacks reset it.
    /// </summary>
    GameObject dialog_;
  }
}
