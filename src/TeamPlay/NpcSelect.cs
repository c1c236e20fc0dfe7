/*
 * Lists the snatch-stage entries from DBFManager in a scrolling grid for picking an NPC stage.
 * Open loads the entries, fills the visible slots and names each slot after its entry's GUID.
 * While scrolling, the wrap content recycles slots through ItemChange, which refills them only
 * while the panel is marked open; Close clears that mark.
 */
using UnityEngine;
using Model.DBF;

namespace TeamPlay
{
    public class NpcSelect : MonoBehaviour
    {
        [SerializeField]private UIPlayAnimation _openPA = null;
        [SerializeField]private UIPlayAnimation _closePA = null;
        [SerializeField]private UIGrid _dataGrid = null;
        private UIMyWrapContent _wrap = null;
        [SerializeField]private UIScrollView _scrollView = null;
		
		/// <summary>
		/// Set by Open after UpdateUI and cleared by Close; ItemChange does nothing while it is
		/// false.
		/// </summary>
		private bool _active = false;

        private object[] _data = new object[] { };

        void Awake()
		{
			_wrap = _dataGrid.GetComponent<UIMyWrapContent > ();
            _wrap.onInitializeItem += ItemChange;
        }

        void OnDestroy()
		{
            _wrap.onInitializeItem -= ItemChange;
			_wrap = null;
        }

        public void Open()
        {
            _openPA.Play(true, false);
            UpdateUI();
			_active = true;
        }

        public void Close()
        {
            _closePA.Play(true, false);
            _active = false;
        }

        public void OnBtnClick()
        {
            switch (UIButton.current.name)
            {
                case "btnBack":
					if ( UIExpeditionController.instance.tweening )
                    {
                        return;
                    }
                    SoundManager.instance.PlayEventSound(SoundEvent.BTN_CLICK, true);
                    UIExpeditionController.instance.ChangeMode(UIExpeditionController.Mode.Room);
                    break;
            }
        }

        public void UpdateUI()
        {
            _data = DBFManager.snatchStageLib.GetList();
			// maxIndex never drops below 3; with 2 entries it stays 3, and ItemChange's range
			// check skips the indices past the data.
			_wrap.maxIndex = Mathf.Max(3,_data.Length-1);
			
			var list = _dataGrid.GetChildList();
			
			Transform t = null;
			NpcSelectSlot nss = null;
			for(var i=0;i<list.Count;i++)
			{
				t = list[i];
				// Slots within the data are activated and renamed to the entry GUID; the rest are
				// hidden.
				if(i < _data.Length)
				{
					nss = t.GetComponent<NpcSelectSlot>();
					nss.SetData(_data[i] as Model.DBF.SnatchStageLib);
					NGUITools.SetActiveSelf(t.gameObject, true);
                    t.name = (_data[i] as Model.DBF.SnatchStageLib).GUID.ToString();
				}else{
					NGUITools.SetActiveSelf(t.gameObject, false);
				}
			}
			
            _dataGrid.Reposition();
            _scrollView.ResetPosition();
        }

		private void ItemChange(GameObject go, int wrapIndex, int realIndex)
		{
			// Recycling callbacks are ignored unless the panel was opened.
			if(!_active)
			{return;}
			
			if(realIndex < 0 || realIndex >= _data.Length)
			{return;}
			
			if ( go.activeInHierarchy )
			{
				var ns = go.GetComponent < NpcSelectSlot > ( );
				ns.SetData(_data[realIndex] as Model.DBF.SnatchStageLib);
                go.name = (_data[realIndex] as Model.DBF.SnatchStageLib).GUID.ToString();
			}
		}
    }
}
