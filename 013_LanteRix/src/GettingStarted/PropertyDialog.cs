using System;
using System.Windows;
using System.Diagnostics;
using System.ComponentModel;
using System.Windows.Threading;
using System.Windows.Controls;

using BulletinBoard.GadgetV1;
using LanteRix;

namespace GettingStarted{
	#region プロパティダイアログ
	#region ダイアログ定義
	public class PropertyDialog : System.Windows.Window,System.Windows.Markup.IComponentConnector{
		GettingStarted _obj;
		GettingStarted.Data[] data;
		bool doing;
		#region XAMLから
		#pragma warning disable 1591

        internal System.Windows.Controls.ListBox listBox1;
        
        internal System.Windows.Controls.Border border1;
        
        internal System.Windows.Controls.Label label1;
        
        internal System.Windows.Controls.TextBox textContent;
        
        internal System.Windows.Controls.Label label3;
        
        internal System.Windows.Controls.TextBox textLaunchItem;
        
        internal System.Windows.Controls.TextBox textParameters;
        
        internal System.Windows.Controls.Label label7;
        
        internal System.Windows.Controls.TextBox textLaunchItem64;
        
        internal System.Windows.Controls.TextBox textParameters64;
        
        internal System.Windows.Controls.ComboBox comboBox1;
        
        internal System.Windows.Controls.Button buttonUp;
        
        internal System.Windows.Controls.Button buttonDown;
        
        internal System.Windows.Controls.Button buttonCancel;
        
        internal System.Windows.Controls.Button buttonOk;
        
        internal System.Windows.Controls.Button buttonNew;
        
        internal System.Windows.Controls.TextBox textGettingStarted;
        
        internal System.Windows.Controls.Label label5;
        
        private bool _contentLoaded;

		#pragma warning restore 1591
		#endregion
			public PropertyDialog(GettingStarted obj){
				_obj=obj;
				this.InitializeComponent();
				this.textGettingStarted.Text=_obj.title;
				this.data=new GettingStarted.Data[6];
				int i;
				int c=0;
				for(i=0;i<6;i++){
					if(obj._data[i].content!=null){
						this.data[c++]=obj._data[i];
						}
					}
				this.doing=false;
				SettingData();
				this.listBox1.SelectedIndex=0;
				}
		#region メソッド
			//========値をセット
			void SettingData(){
				this.listBox1.Items.Clear();
				int i;
				ListBoxItem lb;
				for(i=0;i<6;i++){
					GettingStarted.Data d=this.data[i];
					if(d.content==null)continue;
					lb=new ListBoxItem();
					lb.Content=d.content;
					this.listBox1.Items.Add(lb);
					}
				ListBoxSelChanged(null, null);
				}
			//========リストボックスのアイテム選択が変わった
			void ListBoxSelChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e){
				if(this.doing)return;
				int c=this.listBox1.SelectedIndex;
				if(c<0)return;
				this.doing=true;
				this.textContent.Text=this.data[c].content;
				this.textLaunchItem.Text=this.data[c].launchitem;
				this.textParameters.Text=this.data[c].parameters;
				this.textLaunchItem64.Text=this.data[c].launchitem64;
				this.textParameters64.Text=this.data[c].parameters64;
				if(this.data[c].conditionofclicked==GettingStarted.Data.ConditionOfClicked.None){
					this.comboBox1.SelectedIndex=0;
					}else{
					this.comboBox1.SelectedIndex=1;
					}
				this.doing=false;
				}
			//========テキスト・ランチアイテムがかわった
			void ContentChanged(object sender, System.Windows.Controls.TextChangedEventArgs e){
				if(this.doing)return;
				int c=this.listBox1.SelectedIndex;
				if(c<0)return;
				this.doing=true;
				this.data[c].content=this.textContent.Text;
				this.data[c].launchitem=this.textLaunchItem.Text;
				this.data[c].parameters=this.textParameters.Text;
				this.data[c].launchitem64=this.textLaunchItem64.Text;
				this.data[c].parameters64=this.textParameters64.Text;
				if(this.comboBox1.SelectedIndex==0){
					this.data[c].conditionofclicked=GettingStarted.Data.ConditionOfClicked.None;
					}else{
					this.data[c].conditionofclicked=GettingStarted.Data.ConditionOfClicked.AfterLaunch;
					}
				SettingData();///リストが変わるのでもっかい入れなおす
				this.listBox1.SelectedIndex=c;
				this.doing=false;
				}
			void LaunchItemChanged(object sender, System.Windows.Controls.TextChangedEventArgs e){
				ContentChanged(null, null);
				}
			void ParametersChanged(object sender, System.Windows.Controls.TextChangedEventArgs e){
				ContentChanged(null, null);
				}
			void LaunchItem64Changed(object sender, System.Windows.Controls.TextChangedEventArgs e){
				ContentChanged(null, null);
				}
			void Parameters64Changed(object sender, System.Windows.Controls.TextChangedEventArgs e){
				ContentChanged(null, null);
				}
			void ConditionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e){
				ContentChanged(null, null);
				}
			//========OKボタンが押された
			void buttonOk_Click(object sender, RoutedEventArgs e){
				_obj._data=this.data;
				_obj.title=this.textGettingStarted.Text;
				_obj.LoadText();
				Close();
				}
			//========キャンセルボタンが押された
			void buttonCancel_Click(object sender, RoutedEventArgs e){
				Close();
				}
			//========▲ボタン押された
			void buttonUp_Click(object sender, RoutedEventArgs e){
				int selected;
				selected=this.listBox1.SelectedIndex;
				if(selected<=0)return;
				GettingStarted.Data temp=this.data[selected-1];
				this.data[selected-1]=this.data[selected];
				this.data[selected]=temp;
				SettingData();
				this.listBox1.SelectedIndex=selected-1;
				}
			void buttonDown_Click(object sender, RoutedEventArgs e){
				int selected;
				selected=this.listBox1.SelectedIndex;
				if(selected>=(this.listBox1.Items.Count-1))return;
				GettingStarted.Data temp=this.data[selected+1];
				this.data[selected+1]=this.data[selected];
				this.data[selected]=temp;
				SettingData();
				this.listBox1.SelectedIndex=selected+1;
				}
			//========NEWボタン押された
			void buttonNew_Click(object sender, RoutedEventArgs e){
				if(this.listBox1.Items.Count>=6)return;
				this.data[this.listBox1.Items.Count].content="New item";
				SettingData();
				this.listBox1.SelectedIndex=this.listBox1.Items.Count-1;
				}
			void label3_Drop(object sender, System.Windows.DragEventArgs e){
				IDataObject d=e.Data;
				String[] file=(d.GetData(DataFormats.FileDrop)) as String[];
				String converted;
				if(file!=null && file.Length>0 && file[0]!=null){
					converted=Functions.ConvertWithProgramFilesToEnv(file[0]);
					this.textLaunchItem.Text=converted;
					}
				}
			void label7_Drop(object sender, System.Windows.DragEventArgs e){
				IDataObject d=e.Data;
				String[] file=(d.GetData(DataFormats.FileDrop)) as String[];
				String converted;
				if(file!=null && file.Length>0 && file[0]!=null){
					converted=Functions.ConvertWithProgramFilesToEnv(file[0]);
					this.textLaunchItem64.Text=converted;
					}
				}
		#endregion
		#region InitializeComponent
		[System.Diagnostics.DebuggerNonUserCode()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        public void InitializeComponent() {
            if (_contentLoaded) {
                return;
            }
            _contentLoaded = true;

            System.Uri resourceLocater = new System.Uri("/LanteRix;component/gettingstarted/gettingstartedpropertydialog.xaml", System.UriKind.Relative);


            System.Windows.Application.LoadComponent(this, resourceLocater);
        }
        
        [System.Diagnostics.DebuggerNonUserCode()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        void System.Windows.Markup.IComponentConnector.Connect(int connectionId, object target) {
            switch (connectionId)
            {
            case 1:
                this.listBox1 = ((System.Windows.Controls.ListBox)(target));

#line 76 "GettingStartedPropertyDialog.xaml"
                this.listBox1.SelectionChanged += new System.Windows.Controls.SelectionChangedEventHandler(this.ListBoxSelChanged);

#line default
#line hidden
                return;
            case 2:
                this.border1 = ((System.Windows.Controls.Border)(target));
                return;
            case 3:
                this.label1 = ((System.Windows.Controls.Label)(target));
                return;
            case 4:
                this.textContent = ((System.Windows.Controls.TextBox)(target));

#line 96 "GettingStartedPropertyDialog.xaml"
                this.textContent.TextChanged += new System.Windows.Controls.TextChangedEventHandler(this.ContentChanged);

#line default
#line hidden
                return;
            case 5:
                this.label3 = ((System.Windows.Controls.Label)(target));
                
                #line 117 "GettingStartedPropertyDialog.xaml"
                this.label3.Drop += new System.Windows.DragEventHandler(this.label3_Drop);
                #line default
                #line hidden
                return;
            case 6:
                this.textLaunchItem = ((System.Windows.Controls.TextBox)(target));

#line 131 "GettingStartedPropertyDialog.xaml"
                this.textLaunchItem.TextChanged += new System.Windows.Controls.TextChangedEventHandler(this.LaunchItemChanged);

#line default
#line hidden
                return;
            case 7:
                this.textParameters = ((System.Windows.Controls.TextBox)(target));

#line 132 "GettingStartedPropertyDialog.xaml"
                this.textParameters.TextChanged += new System.Windows.Controls.TextChangedEventHandler(this.ParametersChanged);

#line default
#line hidden
                return;
            case 8:
                this.label7 = ((System.Windows.Controls.Label)(target));

#line 133 "GettingStartedPropertyDialog.xaml"
                this.label7.Drop += new System.Windows.DragEventHandler(this.label7_Drop);

#line default
#line hidden
                return;
            case 9:
                this.textLaunchItem64 = ((System.Windows.Controls.TextBox)(target));

#line 141 "GettingStartedPropertyDialog.xaml"
                this.textLaunchItem64.TextChanged += new System.Windows.Controls.TextChangedEventHandler(this.LaunchItem64Changed);

#line default
#line hidden
                return;
            case 10:
                this.textParameters64 = ((System.Windows.Controls.TextBox)(target));

#line 142 "GettingStartedPropertyDialog.xaml"
                this.textParameters64.TextChanged += new System.Windows.Controls.TextChangedEventHandler(this.Parameters64Changed);

#line default
#line hidden
                return;
            case 11:
                this.comboBox1 = ((System.Windows.Controls.ComboBox)(target));

#line 157 "GettingStartedPropertyDialog.xaml"
                this.comboBox1.SelectionChanged += new System.Windows.Controls.SelectionChangedEventHandler(this.ConditionChanged);

#line default
#line hidden
                return;
            case 12:
                this.buttonUp = ((System.Windows.Controls.Button)(target));

#line 164 "GettingStartedPropertyDialog.xaml"
                this.buttonUp.Click += new System.Windows.RoutedEventHandler(this.buttonUp_Click);

#line default
#line hidden
                return;
            case 13:
                this.buttonDown = ((System.Windows.Controls.Button)(target));

#line 165 "GettingStartedPropertyDialog.xaml"
                this.buttonDown.Click += new System.Windows.RoutedEventHandler(this.buttonDown_Click);

#line default
#line hidden
                return;
            case 14:
                this.buttonCancel = ((System.Windows.Controls.Button)(target));

#line 167 "GettingStartedPropertyDialog.xaml"
                this.buttonCancel.Click += new System.Windows.RoutedEventHandler(this.buttonCancel_Click);

#line default
#line hidden
                return;
            case 15:
                this.buttonOk = ((System.Windows.Controls.Button)(target));

#line 168 "GettingStartedPropertyDialog.xaml"
                this.buttonOk.Click += new System.Windows.RoutedEventHandler(this.buttonOk_Click);

#line default
#line hidden
                return;
            case 16:
                this.buttonNew = ((System.Windows.Controls.Button)(target));

#line 169 "GettingStartedPropertyDialog.xaml"
                this.buttonNew.Click += new System.Windows.RoutedEventHandler(this.buttonNew_Click);

#line default
#line hidden
                return;
            case 17:
                this.textGettingStarted = ((System.Windows.Controls.TextBox)(target));
                return;
            case 18:
                this.label5 = ((System.Windows.Controls.Label)(target));
                return;
            }
            this._contentLoaded = true;
        }


		#endregion
		}
	#endregion
	#endregion
	}
