using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class MenuController : MonoInstance<MenuController>
{
	public enum SelectMode 
	{
		TEMPLATE,
		MINE,
	}

	public CarTemplateSet BuildCarTemplateSet;

	public Transform SelectedCar;

	private List<CarEntity> carEntities = new List<CarEntity>();
	private List<CarEntity> templateCarEntities = new List<CarEntity>();
	private List<CarTemplate> buildCarTemplates = new List<CarTemplate>();
	private MouseOrbitImproved mouseOrbit;
	
	private int listIndex = 0;
	private int templateListIndex = 0;
	private CarParameter carParameter;
	
	private bool isLoading = false;
	private int openingScreenCount = 0;

	private SelectMode mode = SelectMode.MINE;
	
	public CarParameter CurrentCarParameter
	{
		get
		{
			return this.carParameter;
		}
	}

	public SelectMode Mode
	{
		get
		{
			return this.mode;
		}
		set
		{
			this.mode = value;
			OnModeChanged(this.mode);
		}
	}
	
	public Action < SelectMode > OnModeChanged = ( obj ) => {};


	private void Awake()
	{
		base.Awake();
		if (this.SelectedCar == null)
		{
			Debug.LogError("SelectedCar is null");
		}
		this.mouseOrbit = Camera.main.gameObject.GetComponent<MouseOrbitImproved>();
	}

	private void Start()
	{
		Resources.UnloadUnusedAssets();

		UILoadingManager.Instance.Hide();

		this.carEntities = BuildDataDataManager.Instance.GetAll();
		this.buildCarTemplates = this.BuildCarTemplateSet.GetAll();
		
		if (0 < this.carEntities.Count)
		{
			this.SetCar(this.carEntities[listIndex]);
			UICarListPanel.Instance.ListIndex = listIndex + 1;
		}
		else
		{
			UICarListPanel.Instance.ListIndex = 0;
		}
		
		UICarListPanel.Instance.MaxListIndex = this.carEntities.Count;
		
		int maxSlotNum = BuildDataDataManager.Instance.SlotNum;
		UICarListPanel.Instance.MaxSlotNum = maxSlotNum;
		
		AudioManager.Instance.Play("BGM1");

		GoogleAnalyticsTracker.TrackAppviewByLevelName(String.Empty);
		if (!AppUpdateChecker.IsAlreadyChecked) 
		{
			AppUpdateChecker.Instance.Check();
		} 
		else 
		{
			int launchNumber = AppStatusDataManager.Instance.GetLaunchNumber();
			if (10 <= launchNumber && launchNumber % 10 == 0 && RateUsHelper.CanShow()) 
			{
				RateUsHelper.Show();
			}
		}
	}

	private void Update()
	{
		if (Input.GetKeyDown(KeyCode.Escape))
		{
			UIAlertManager.Instance.__("CONFIRM_TO_QUIT", () =>
			{
				Application.Quit();
			}
			,() => {} );
		}
	}

	private void OnEnable()
	{
		UIShopManager.OnOpened += this.HandleFullscreenOpened;
		UIAlertManager.OnOpened += this.HandleFullscreenOpened;
		UIInputPanelManager.OnOpened += this.HandleFullscreenOpened;
		UIOptionPanel.OnOpened += this.HandleFullscreenOpened;
		UIWebviewPanel.OnOpened += this.HandleFullscreenOpened;
		UIiCloudPanel.OnOpened += this.HandleFullscreenOpened;
		UIGalleryPanel.OnOpened += this.HandleFullscreenOpened;
		
		UIShopManager.OnClosed += this.HandleFullscreenClosed;
		UIAlertManager.OnClosed += this.HandleFullscreenClosed;
		UIInputPanelManager.OnClosed += this.HandleFullscreenClosed;
		UIOptionPanel.OnClosed += this.HandleFullscreenClosed;
		UIWebviewPanel.OnClosed += this.HandleFullscreenClosed;
		UIiCloudPanel.OnClosed += this.HandleFullscreenClosed;
		UIGalleryPanel.OnClosed += this.HandleFullscreenClosed;
		
		BuildDataDataManager.OnChanged += this.HandleBuildDataChanged;
	}
	
	private void OnDisable()
	{
		UIShopManager.OnOpened -= this.HandleFullscreenOpened;
		UIAlertManager.OnOpened -= this.HandleFullscreenOpened;
		UIInputPanelManager.OnOpened -= this.HandleFullscreenOpened;
		UIOptionPanel.OnOpened -= this.HandleFullscreenOpened;
		UIWebviewPanel.OnOpened -= this.HandleFullscreenOpened;
		UIiCloudPanel.OnOpened -= this.HandleFullscreenOpened;
		UIGalleryPanel.OnOpened -= this.HandleFullscreenOpened;
		
		UIShopManager.OnClosed -= this.HandleFullscreenClosed;
		UIAlertManager.OnClosed -= this.HandleFullscreenClosed;
		UIInputPanelManager.OnClosed -= this.HandleFullscreenClosed;
		UIOptionPanel.OnClosed -= this.HandleFullscreenClosed;
		UIWebviewPanel.OnClosed -= this.HandleFullscreenClosed;
		UIiCloudPanel.OnClosed -= this.HandleFullscreenClosed;
		UIGalleryPanel.OnClosed -= this.HandleFullscreenClosed;
		
		BuildDataDataManager.OnChanged -= this.HandleBuildDataChanged;

		if (AudioManager.HasInstance)
		{
			AudioManager.Instance.Stop("BGM1");
		}

	}
	
	public CarEntity CurrentCarEntity()
	{
		return this.carEntities[listIndex];
	}
	
	public void SetCar(CarEntity entity)
	{
		this.StartCoroutine("_SetCar", entity);
	}
	
	public void SetCar(CarTemplate template)
	{
		if (!template.IsValid()) 
		{
			Debug.LogWarning("Invalid:" + template.displayName);
			this.buildCarTemplates.RemoveAt(this.templateListIndex);
			return;
		}
		
		UICarListPanel.Instance.CostMoney = template.CostMoney;
		UICarListPanel.Instance.CostGem = template.CostGem;
		
		CarEntity entity = new CarEntity(template);
		this.StartCoroutine("_SetCar", entity);
	}
	
	private IEnumerator _SetCar(CarEntity entity)
	{
		this.isLoading = true;
		
		foreach (Transform t in this.SelectedCar) 
		{
			GameObject.Destroy(t.gameObject);
		}
		
		List<SerializedCar> deserialized = BlockStore.DeserializeWithDecomporessionFromByteArray(entity.data);
		
		yield return new WaitForSeconds(0f);
		
		BlockStore.MakeObject(deserialized, this.SelectedCar, BlockSet.Instance);
		
		this.carParameter = CarAssembler.CalculateCarParameter(this.SelectedCar);
		this.SetupCamera(this.carParameter);
		
		UICarInfoPanel.Instance.CarParameter(this.carParameter);
		
		string carName;
		if ( this.mode == SelectMode.TEMPLATE )
		{
			carName = LocalizationHelper.__(entity.name);
		}
		else
		{
			carName = entity.name;
		}

		UICarListPanel.Instance.CarName = carName;
			
		deserialized = null;
		Resources.UnloadUnusedAssets();
		
		this.isLoading = false;
	}

	public void RefreshCarList()
	{
		switch(this.mode)
		{
			case SelectMode.MINE:
				this.MovePrevCarEntityIndex();
				this.MoveNextCarEntityIndex();
				UICarListPanel.Instance.ListIndex = this.listIndex + 1;
				UICarListPanel.Instance.MaxListIndex = this.carEntities.Count;
				this.SetCar(this.carEntities[listIndex]);
				break;
			case SelectMode.TEMPLATE:
				this.MovePrevTemplateIndex();
				this.MoveNextTemplateIndex();
				UICarListPanel.Instance.ListIndex = this.templateListIndex + 1;
				UICarListPanel.Instance.MaxListIndex = this.buildCarTemplates.Count;
				this.SetCar(this.buildCarTemplates[this.templateListIndex]);
				break;	
		}
	}

	public void HandleCarListRightButtonClicked()
	{	
		if (this.isLoading) 
		{
			return;
		}
		
		switch(this.mode)
		{
			case SelectMode.MINE:
				this.MoveNextCarEntityIndex();
				UICarListPanel.Instance.ListIndex = this.listIndex + 1;
				UICarListPanel.Instance.MaxListIndex = this.carEntities.Count;
				this.SetCar(this.carEntities[listIndex]);
				break;
			case SelectMode.TEMPLATE:
				this.MoveNextTemplateIndex();
				UICarListPanel.Instance.ListIndex = this.templateListIndex + 1;
				UICarListPanel.Instance.MaxListIndex = this.buildCarTemplates.Count;
				this.SetCar(this.buildCarTemplates[this.templateListIndex]);
				break;	
		}
		
		AudioManager.Instance.Play ("Change");
	}
	
	public void HandleCarListLeftButtonClicked()
	{	
		if (this.isLoading) 
		{
			return;
		}
		
		switch(this.mode)
		{
			case SelectMode.MINE:
				this.MovePrevCarEntityIndex();
				UICarListPanel.Instance.ListIndex = this.listIndex + 1;
				UICarListPanel.Instance.MaxListIndex = this.carEntities.Count;
				this.SetCar(this.carEntities[listIndex]);
				break;
			case SelectMode.TEMPLATE:
				this.MovePrevTemplateIndex();
				UICarListPanel.Instance.ListIndex = this.templateListIndex + 1;
				UICarListPanel.Instance.MaxListIndex = this.buildCarTemplates.Count;
				this.SetCar(this.buildCarTemplates[this.templateListIndex]);
				break;	
		}
		
		AudioManager.Instance.Play ("Change");
	}

	private void MoveNextCarEntityIndex()
	{
		int maxIndex = this.carEntities.Count;
		
		if (this.listIndex == maxIndex - 1)
		{
			this.listIndex = 0;
		}
		else
		{
			this.listIndex++;
		}
	}
	
	private void MovePrevCarEntityIndex()
	{
		int maxIndex = this.carEntities.Count;
		
		if (this.listIndex == 0)
		{
			this.listIndex = maxIndex - 1;
		}
		else
		{
			this.listIndex--;
		}
	}

	private void MoveNextTemplateIndex()
	{
		int maxIndex = this.buildCarTemplates.Count;
		
		if (this.templateListIndex == maxIndex - 1)
		{
			this.templateListIndex = 0;
		}
		else
		{
			this.templateListIndex++;
		}	
	}
	
	private void MovePrevTemplateIndex()
	{
		int maxIndex = this.buildCarTemplates.Count;

		if (this.templateListIndex == 0)
		{
			this.templateListIndex = maxIndex - 1;
		}
		else
		{
			this.templateListIndex--;
		}	
	}

	private void SetupCamera()
	{
		Vector3 size = CarAssembler.CalculateSize(this.SelectedCar);
		this.mouseOrbit.Distance = size.magnitude;
		this.mouseOrbit.CenterPosition = CarAssembler.CalculateCenter(this.SelectedCar);
	}

	private void SetupCamera(CarParameter parameter)
	{
		Vector3 size = parameter.Size;
		this.mouseOrbit.Distance = size.magnitude;
		this.mouseOrbit.CenterPosition = parameter.Center;
	}


	public void HandleNewButtonClicked()
	{
		AudioManager.Instance.Play ("Click");
		this.GoToModeTemplate();
	}
	
	public void HandleBackButtonClicked()
	{
		AudioManager.Instance.Play ("Click");
		this.GoToModeMine();
	}

	public void GoToModeMine()
	{
		this.Mode = SelectMode.MINE;
		
		UICarListPanel.Instance.ListIndex = 0 < this.carEntities.Count ? listIndex + 1 : 0;
		UICarListPanel.Instance.MaxListIndex = this.carEntities.Count;

		if (0 < this.carEntities.Count)
		{
			SetCar(this.carEntities[listIndex]);
		}
	}
	
	public void GoToModeTemplate()
	{
		this.Mode = SelectMode.TEMPLATE;
		
		UICarListPanel.Instance.ListIndex = this.templateListIndex + 1;
		UICarListPanel.Instance.MaxListIndex = this.buildCarTemplates.Count;
		
		SetCar(this.buildCarTemplates[this.templateListIndex]);
	}

	public void HandleNameInputFieldTextEdited()
	{
		string text = UICarListPanel.Instance.NameText;

		this.carEntities[listIndex].name = text;
		BuildDataDataManager.Instance.SetName(this.carEntities[listIndex].id, text);
	}

	public void HandleDeleteButtonClicked()
	{
		AudioManager.Instance.Play ("Click");
		string message = LocalizationHelper.__("DELETE_CAR");
		UIAlertManager.Instance.Create(message, () => 
		{
			if (this.carEntities.Count <= 1)
			{
				UIAlertManager.Instance.Create(LocalizationHelper.__("NO_CAR_TO_DELETE"));
				return;
			}
			
			CarEntity carEntity = this.carEntities[this.listIndex];
			
			List<SerializedCar> sc = BlockStore.DeserializeWithDecomporessionFromByteArray(carEntity.data);
			
			foreach (SerializedCar c in sc)
			{
				Block block = BlockSet.Instance.GetOneById(c.id);
				if (!block.IsFree())
				{
					InventoryItemStockDataManager.Instance.Increase(block);
				}
			}
			
			InventoryItemStockDataManager.Instance.Flush();
			
			BuildDataDataManager.Instance.Delete(carEntity.id);
			this.carEntities.RemoveAt(this.listIndex);
			RefreshCarList();
			
			UIAlertManager.Instance.Create(LocalizationHelper.__("DELETE_COMPLETE"));
			GoogleAnalyticsTracker.LogEvent("Build", "Delete", String.Empty, 0);
		}
		,() => {} );
	}

	public void HandleEditButtonClicked()
	{
		AudioManager.Instance.Play ("Click");
		BuildSettings.Instance.isNew = false;
		BuildSettings.Instance.playerCarEntity = this.carEntities[this.listIndex];
		this.GoToBuild();
	}

	public void HandleCopyButtonClicked()
	{
		AudioManager.Instance.Play ("Click");
		
		int maxSlot = BuildDataDataManager.Instance.SlotNum;
		
		if (this.carEntities.Count == maxSlot)
		{
			UIAlertManager.Instance.Create(LocalizationHelper.__("REACHED_MAX_SLOT"));
			return;
		}
		
		InventoryCartDataManager.Expenses expenses = InventoryCartDataManager.Instance.GetTargetExpenses(this.SelectedCar);
		
		UIAlertManager.Instance.Create(LocalizationHelper.Format("COPY_AND_BUILD_FOR", expenses.money, expenses.gem),() => {
			
			CarEntity targetCarEntity = this.carEntities[this.listIndex];
			if (MoneyDataManager.Instance.Has(expenses.money) 
			    && GemDataManager.Instance.Has(expenses.gem))
			{
				UIInputPanelManager.Instance.Create(LocalizationHelper.__("INPUT_NAME"), (string text) =>
                {
				
					int id = 0;
					CarEntity ce = new CarEntity(targetCarEntity);
					ce.name = text;
					BuildDataDataManager.Instance.Add(ce, out id);
					ce.id = id;
					
					BuildSettings.Instance.isNew = false;
					BuildSettings.Instance.playerCarEntity = ce;
					
					MoneyDataManager.Instance.Consume(expenses.money);
					GemDataManager.Instance.Consume(expenses.gem);
					
					AudioManager.Instance.Play ("Purchase");
					GoogleAnalyticsTracker.LogEvent("Build", "Copy", String.Empty, 0);
					
					this.GoToBuild();
					
				}, targetCarEntity.name + " Copy");

			}
			else
			{	
				UIAlertManager.Instance.Create(LocalizationHelper.__("NO_MONEY_AND_OPEN_SHOP"),() =>
		        {
					UIShopManager.Instance.Open();
		        });
			}
		}
		,() => {} );
	}

	public void HandleSelectButtonClicked()
	{
		AudioManager.Instance.Play ("Click");
		
		int maxSlot = BuildDataDataManager.Instance.SlotNum;

		if (this.carEntities.Count == maxSlot)
		{
			UIAlertManager.Instance.Create(LocalizationHelper.__("REACHED_MAX_SLOT"));
			return;
		}
		
		CarTemplate template = this.buildCarTemplates[this.templateListIndex];
		if (!template.IsValid()) 
		{
			return;
		}

		UIAlertManager.Instance.Create(LocalizationHelper.__("BUY_AND_BUILD"),() => {
			if (MoneyDataManager.Instance.Has(template.CostMoney) 
			    && GemDataManager.Instance.Has(template.CostGem))
			{
				
				UIInputPanelManager.Instance.Create(LocalizationHelper.__("INPUT_NAME"), (string text) =>
				{
				
					int id = 0;
					CarEntity ce = new CarEntity(template);
					ce.name = text;
					BuildDataDataManager.Instance.Add(ce, out id);
					ce.id = id;
						
					BuildSettings.Instance.isNew = false;
					BuildSettings.Instance.playerCarEntity = ce;
					
					MoneyDataManager.Instance.Consume(template.CostMoney);
					GemDataManager.Instance.Consume(template.CostGem);
					
					AudioManager.Instance.Play ("Purchase");	
					GoogleAnalyticsTracker.LogEvent("Build", "New", template.displayName, 0);
		
					this.GoToBuild();
					
				}, template.displayName);
			}
			else
			{	
				UIAlertManager.Instance.Create(LocalizationHelper.__("NO_MONEY_AND_OPEN_SHOP"),() =>
				{
					UIShopManager.Instance.Open();
				});
			}
		}
		,() => {} );
	}

	public void HandlePurchaseSlotButtonClicked()
	{
		AudioManager.Instance.Play ("Click");

		long slotUnit = SlotSettingsDataManager.SLOT_TIER_UNIT;
		long costGem = SlotSettingsDataManager.SLOT_PURCHASE_COST_GEM;
		
		string message = LocalizationHelper.Format("PURCHASE_SLOT", slotUnit, costGem);
		
		UIAlertManager.Instance.Create(message, () =>
        {
			if (GemDataManager.Instance.Has(costGem)) 
			{
				if (SlotSettingsDataManager.Instance.RaiseTier()) 
				{
					GemDataManager.Instance.Consume(costGem);
					UIAlertManager.Instance.Create(LocalizationHelper.__("RAISED_SLOT"));
					
					int maxSlotNum = BuildDataDataManager.Instance.SlotNum;
					UICarListPanel.Instance.MaxSlotNum = maxSlotNum;
					
					AudioManager.Instance.Play ("Purchase");	
					GoogleAnalyticsTracker.LogEvent("Purchase", "Slot", "Menu", maxSlotNum);
				}
				else
				{
					UIAlertManager.Instance.Create(LocalizationHelper.__("MAX_SLOT"));
				}
			}
			else
			{
				UIAlertManager.Instance.Create(LocalizationHelper.__("NO_GEM"));
			}
        }
		,() => {} );	
	}
	
	public void HandleCampaignButtonClicked()
	{
		AudioManager.Instance.Play ("Click");
		
		BattleSettings.Instance.isMultiplay = false;
		BattleSettings.Instance.playerCarEntity = this.carEntities[this.listIndex];
		
		BuildDataDataManager.Instance.SetUpdated(this.carEntities[this.listIndex].id);

		this.GoToCampaign();
	}
	
	public void HandleOnlineButtonClicked()
	{
		AudioManager.Instance.Play ("Click");
		
		BattleSettings.Instance.isMultiplay = true;
		BattleSettings.Instance.playerCarEntity = this.carEntities[this.listIndex];
		BuildDataDataManager.Instance.SetUpdated(this.carEntities[this.listIndex].id);
		
		this.GoToOnline();
	}

	public void HandleSendUserBuildTemplateByMailButtonClicked()
	{
		AudioManager.Instance.Play ("Click");
		
		if(this.mode != SelectMode.MINE)
		{
			GoToModeMine();
		}
		
		if(this.mode == SelectMode.TEMPLATE)
		{
			return;
		}
		
		ScreenCapture capture = Camera.main.gameObject.GetComponent<ScreenCapture>();
		
		capture.Take( (Texture2D texture) => 
		{
            SendMail(texture);
        } );
	}

	void SendMail(Texture2D texture)
	{
		CarEntity playerCarEntity = this.carEntities[this.listIndex];  
		string data = Convert.ToBase64String(playerCarEntity.data);
		string title = "Battle Car Craft Car Build Data";
		string content = "Please send us your awesome cars!<br />Car Name: "
			+ playerCarEntity.name + "<br />Short Description: <br /><br />Your Name: <br />Twitter ID: <br /><br /><br />Please do not edit below this line <br /> --- <br /><pre>" + data + "</pre>";
		string address = "builddata@mail.example";
		
		AndroidSocialGate.SendMail(title, content, title, address, texture);
	}

	public void HandleFullscreenOpened()
	{
		openingScreenCount++;
		
		if (openingScreenCount == 1) 
		{
			this.mouseOrbit.IsActivated = false;
		}
	}

	public void HandleFullscreenClosed()
	{
		if (openingScreenCount > 0)
		{
			openingScreenCount--;
		}
		
		if (openingScreenCount == 0)
		{
			this.mouseOrbit.IsActivated = true;
		}
	}

	private void HandleBuildDataChanged()
	{
		this.carEntities = BuildDataDataManager.Instance.GetAll();
		this.listIndex = 0;
		this.RefreshCarList();
	}

	private void GoToBuild()
	{
		UILoadingManager.Instance.Show();
		Application.LoadLevel("Build");
	}

	private void GoToCampaign()
	{
		BattleHelper.Instance.ConsumeOrRefuel(delegate (bool isFueled)
        {
	        if (isFueled)
	        {
				UILoadingManager.Instance.Show();
				Application.LoadLevel("SelectBattle");
	        }
        });
	}
	
	private void GoToOnline()
	{
		BattleHelper.Instance.ConsumeOrRefuel(delegate (bool isFueled)
        {
	        if (isFueled)
	        {
				UILoadingManager.Instance.Show();
				Application.LoadLevel("MultiplayLobby");
	        }
        });
	}
}
