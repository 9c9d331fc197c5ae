/*
 * Drives an idol NPC's dance from a stage show's beat, opens that artist's dialog, and gives a
 * rare cosmetic drop from monsters. It also runs the starting-weapon picker and builds the storage
 * building with its keeper. The picker flow starts when CheckStarter sets showStarter while no
 * start has been chosen. DrawStarter then draws 18 cards, and a click sets starterPick and zeroes
 * starterPickT. DrawStarterPick animates the chosen card and after 1.5 seconds calls
 * ChooseStarter, which saves and equips the item. The warehouse keeper's dialog and the nearby
 * interactable both end in OpenStorage.
 */
using UnityEngine;

namespace SelvaNex {
public partial class WorldMode : MonoBehaviour {

    /// <summary>
    /// With no show, or a show that is not playing, the model breathes from phase, waves the raised
    /// right arm and eases its root back to facing forward. During a show, Beat picks one of four
    /// sections of 8 beats each, cycling through them. For example, Beat 19 gives section 19/8=2
    /// and inBar 19%8=3.
    /// </summary>
    void IdolDance(Npc n, float phase){
        CharacterModel m=n.model;
        StageShow show=StageShow.I;
        bool playing=show!=null && show.Playing;
        float t=Time.time;
        if(!playing){
            float breathe=Mathf.Sin(phase*2.0f);
            m.hips.localPosition=new Vector3(0,0.8f+breathe*0.012f,0);
            m.armL.localRotation=Quaternion.Euler(-5+breathe*2f,0,-8);
            m.armR.localRotation=Quaternion.Euler(-150,0,18+Mathf.Sin(t*4f)*22f);
            m.torso.localRotation=Quaternion.Euler(2+breathe,0,0);
            m.legL.localRotation=m.legR.localRotation=Quaternion.identity;
            // Slerp at rate deltaTime*4 turns the root back gradually, so the yaw left over from a
            // show spin does not snap to zero.
            m.root.localRotation=Quaternion.Slerp(m.root.localRotation,Quaternion.Euler(0,0f,0),Time.deltaTime*4f);
            return;
        }
        float pulse=show.Pulse;
        float beatPhase=show.BeatPhase;
        int section=(show.Beat/8)%4;
        int inBar=show.Beat%8;
        // The bob peaks at mid-beat. With beatPhase 0.5, sin(π/2)=1, so the hips rise by 0.06.
        float bob=(1-pulse)*0.0f+Mathf.Sin(beatPhase*Mathf.PI)*0.06f;
        Vector3 hip=new Vector3(0,0.78f+bob,0);
        Quaternion armLpose=Quaternion.Euler(-118,0,30);
        float spinYaw=0;
        switch(section){
        case 0:
            m.armR.localRotation=Quaternion.Euler(-165+pulse*35f,0,12);
            m.torso.localRotation=Quaternion.Euler(4,Mathf.Sin(t*2.4f)*12f,Mathf.Sin(t*2.4f)*5f);
            m.legL.localRotation=Quaternion.Euler(-pulse*10f,0,-4);
            m.legR.localRotation=Quaternion.Euler(0,0,4);
            spinYaw+=Mathf.Sin(t*1.2f)*15f;
            break;
        case 1:{
            // s flips every beat, 1 on even inBar and -1 on odd. The hips slide from -s*0.18 to
            // s*0.18 across the beat, and only the leg on the side of s lifts, by up to 28
            // degrees.
            float s=(inBar%2==0)?1:-1;
            hip.x=Mathf.Lerp(-s,s,Mathf.SmoothStep(0,1,beatPhase))*0.18f;
            m.legL.localRotation=Quaternion.Euler(s>0?-28f*Mathf.Sin(beatPhase*Mathf.PI):0,0,-6);
            m.legR.localRotation=Quaternion.Euler(s<0?-28f*Mathf.Sin(beatPhase*Mathf.PI):0,0,6);
            m.armR.localRotation=Quaternion.Euler(-170,0,25+Mathf.Sin(t*5f)*30f);
            m.torso.localRotation=Quaternion.Euler(2,0,-s*6f*Mathf.Sin(beatPhase*Mathf.PI));
            break;
        }
        case 2:{
            // turn runs from 0 to 1 over the first two beats of the bar and then holds at 1. For
            // example, inBar 0 at phase 0.5 gives 0.25 and inBar 1 at phase 1 gives 1. The result
            // is one full 360-degree spin that ends facing forward.
            float turn=(inBar<2)?(inBar+beatPhase)/2f:1f;
            spinYaw+=Mathf.SmoothStep(0,1,turn)*360f;
            m.armR.localRotation=Quaternion.Euler(-90,0,75-pulse*15f);
            m.torso.localRotation=Quaternion.Euler(-4,0,Mathf.Sin(t*3f)*4f);
            m.legL.localRotation=Quaternion.Euler(0,0,-8);
            m.legR.localRotation=Quaternion.Euler(-12,0,10);
            break;
        }
        default:
            // In section 3 the hips jump up to 0.22 higher, on top of the shared bob.
            hip.y+=Mathf.Sin(beatPhase*Mathf.PI)*0.22f;
            m.armR.localRotation=Quaternion.Euler(-100+pulse*10f,0,8);
            m.legL.localRotation=Quaternion.Euler(-20*Mathf.Sin(beatPhase*Mathf.PI),0,-5);
            m.legR.localRotation=Quaternion.Euler(-20*Mathf.Sin(beatPhase*Mathf.PI),0,5);
            m.torso.localRotation=Quaternion.Euler(-6,0,0);
            break;
        }
        // These writes come after the switch, so every section shares the left-arm pose. The root
        // yaw is set absolutely from spinYaw and does not accumulate between frames.
        m.armL.localRotation=armLpose;
        m.hips.localPosition=hip;
        m.root.localRotation=Quaternion.Euler(0,spinYaw,0);
    }

    /// <summary>
    /// The integer Random.Range excludes its upper bound, so the chosen index is always within
    /// lines.
    /// </summary>
    void OpenArtistDialog(){
        var a=CurrentArtist;
        var d=new Dialog(){title=a.name+"  -  "+a.title,color=VoxelFactory.Hex("ff3a5a")};
        d.text=a.lines[UnityEngine.Random.Range(0,a.lines.Length)]+"\n\nFique pertinho do palco para ouvir o show. Dizem que quem luta com o coração em chamas encontra pelo caminho peças do meu figurino... (cabelo e traje da Koerai: drop raro de monstros para personagens femininas)";
        // The autograph button plays a cheer and draws a particle burst and a heart above the
        // player. With no player, the heart appears at StageCenter and the burst is skipped.
        d.Add("Pedir um autógrafo",()=>{
            Sfx.Play(Snd.Cheer,0.6f,1.3f,0.06f);
            if(player!=null)Fx.Burst(player.transform.position+Vector3.up*1.8f,new Color(1,0.3f,0.4f),18,4f,0.1f,0.8f,-1,0.6f,null);
            Fx.Text("♥",player!=null?player.transform.position+Vector3.up*2.6f:StageCenter,new Color(1,0.35f,0.45f),1.4f,1.6f);
            Close();
        });
        d.Add("Fechar",Close);
        dialog=d;
    }

    /// <summary>
    /// Only non-dummy monsters can drop the set, and only when the saved look is female. The chance
    /// is checked boss first, then elite: 0.20, 0.04 or 0.004, so an elite boss uses 0.20. A roll
    /// at or above the chance aborts the drop.
    /// </summary>
    void TryDropKoeraiSet(MonsterDef d,int level,Vector3 pos){
        if(d==null || d.dummy || Save==null || Save.look==null || !Save.look.Female)return;
        double chance=d.boss?0.20:d.elite?0.04:0.004;
        if(rng.NextDouble()>=chance)return;
        var pool=new System.Collections.Generic.List<System.Collections.Generic.KeyValuePair<CosmeticKind,int>>();
        // The pool holds only pieces that are still locked. When both are already unlocked, a
        // successful roll returns with no reward.
        if(!Cosmetics.IsUnlocked(CosmeticKind.Hair,58))pool.Add(new System.Collections.Generic.KeyValuePair<CosmeticKind,int>(CosmeticKind.Hair,58));
        if(!Cosmetics.IsUnlocked(CosmeticKind.Outfit,22))pool.Add(new System.Collections.Generic.KeyValuePair<CosmeticKind,int>(CosmeticKind.Outfit,22));
        if(pool.Count==0)return;
        // The piece is picked uniformly from the locked ones, so with one left it is always that
        // one.
        var pick=pool[rng.Next(pool.Count)];
        Cosmetics.Unlock(pick.Key,pick.Value);
        string nm=Cosmetics.Name(pick.Key,pick.Value);
        Color fx=VoxelFactory.Hex("ff3a5a");
        Fx.Text("COLEÇÃO KOERAI!",pos+Vector3.up*4.2f,fx,0.8f,2.0f);
        AddChat("Sistema","Você conseguiu uma peça da Koerai: "+nm+"! Use no guarda-roupa (Boutique da Aurora).",fx);
        // The banner and loot sound come later from the coroutine, so they do not overlap the
        // floating text shown here.
        StartCoroutine(KoeraiDropFx(nm));
    }
    System.Collections.IEnumerator KoeraiDropFx(string nm){
        // WaitForSecondsRealtime makes this 1.2 second delay ignore Time.timeScale.
        yield return new WaitForSecondsRealtime(1.2f);
        Color fx=VoxelFactory.Hex("ff3a5a");
        Fx.Banner("COLEÇÃO KOERAI!",nm+" foi para o seu guarda-roupa",fx,3.5f);
        Sfx.Play(Snd.Loot,1f,1.2f,0);
        if(player!=null)Fx.Burst(player.transform.position+Vector3.up*1.6f,fx,30,6f,0.12f,0.8f,-1,0.6f,null);
    }

    void CheckStarter(){ if(!Save.chosenStart)showStarter=true; }
    /// <summary>
    /// Maps v within [min,max] to 1..5 pips as 1+round((v-min)/(max-min)*4). For example, min 100,
    /// max 300 and v 200 give 1+2=3. The 0.001 floor avoids dividing by zero when all values are
    /// equal, and those values then map to 1.
    /// </summary>
    static int Pips(float v,float min,float max){ return Mathf.Clamp(1+Mathf.RoundToInt((v-min)/Mathf.Max(0.001f,max-min)*4f),1,5); }
    /// <summary>
    /// Null or empty input gives "". A cut happens at the first ". " only past index 10 and keeps
    /// the period, so a very early period does not shorten the text. Without such a break, the
    /// whole string comes back with newlines turned into spaces.
    /// </summary>
    static string FirstSentence(string s){
        if(string.IsNullOrEmpty(s))return "";
        s=s.Replace("\n"," ");
        int k=s.IndexOf(". "); if(k>10)return s.Substring(0,k+1);
        return s;
    }
    void DrawStarter(){
        var ev=Event.current;
        // A negative starterMinHp marks the bounds as not yet computed. The first draw scans all
        // 18 sample weapons once for the HP and range extremes that Pips scales against.
        if(starterMinHp<0){ starterMinHp=float.MaxValue;starterMaxHp=float.MinValue;starterMinRange=float.MaxValue;starterMaxRange=float.MinValue;
            for(int i=0;i<18;i++){ Weapon w=WeaponRegistry.Sample(i); starterMinHp=Mathf.Min(starterMinHp,w.MaxHp);starterMaxHp=Mathf.Max(starterMaxHp,w.MaxHp);starterMinRange=Mathf.Min(starterMinRange,w.PreferredRange);starterMaxRange=Mathf.Max(starterMaxRange,w.PreferredRange); } }
        Gui.Rect(new Rect(0,0,Gui.W,Gui.H),new Color(0,0,0,0.5f));
        Gui.Text(new Rect(0,26,Gui.W,56),"ESCOLHA SUA ARMA INICIAL",40,Color.white,TextAnchor.MiddleCenter,3);
        Gui.Text(new Rect(0,80,Gui.W,26),"Passe o mouse para ver as habilidades  •  as outras armas vêm da forja e dos monstros",16,Gui.GlassSub,TextAnchor.MiddleCenter,1);
        // Card width is 290 or less, so that 6 columns, 5 gaps and an 80 px margin fit in the
        // screen width. x0 centers that grid, and 18 cards fill 3 rows.
        float pad=16,cw=Mathf.Min(290f,(Gui.W-80-pad*5)/6f),ch=222f;
        float x0=Gui.W/2f-(6*cw+5*pad)/2f,y0=124f;
        int hover=-1; Rect hoverR=new Rect();
        // While a pick animates, hover and buttons are disabled. The other cards fade as 1-t*3, so
        // at t=0.2 their alpha is 0.4 and they are gone by one third of a second.
        bool picking=starterPick>=0;
        var bgClr=GUI.color;
        for(int idx=0;idx<18;idx++){
            Weapon w=WeaponRegistry.Sample(idx);
            Rect cr=new Rect(x0+(idx%6)*(cw+pad),y0+(idx/6)*(ch+pad),cw,ch);
            bool hov=!picking && cr.Contains(ev.mousePosition);
            if(hov){hover=idx;hoverR=cr;}
            Color fx=w.FxColor;
            Rect rr=hov?new Rect(cr.x,cr.y-4,cr.width,cr.height):cr;
            // The picked card is left out here because DrawStarterPick draws it in motion.
            if(idx!=starterPick || !picking){
                if(picking)GUI.color=new Color(1,1,1,Mathf.Clamp01(1f-starterPickT*3f));
                Gui.GlassPanel(rr,18);
                Gui.RoundRect(new Rect(rr.x+18,rr.y,rr.width-36,4),new Color(fx.r,fx.g,fx.b,hov?1f:0.7f),2);
                if(hov)Gui.RoundFrame(rr,new Color(fx.r,fx.g,fx.b,0.85f),2f,18);
                Rect ic=new Rect(rr.x+14,rr.y+18,72,72); Gui.GlassInset(ic,14);
                var itx=ItemIcons.Get(ItemGen.Starter(idx));
                if(itx!=null)GUI.DrawTexture(new Rect(ic.x+8,ic.y+8,56,56),itx,ScaleMode.ScaleToFit);
                Color nc=Color.Lerp(fx,Color.white,0.45f);
                Gui.TextFit(new Rect(ic.xMax+12,rr.y+18,rr.width-(ic.xMax+12-rr.x)-12,28),w.Name.ToUpperInvariant(),20,nc,TextAnchor.UpperLeft,1);
                Gui.TextFit(new Rect(ic.xMax+12,rr.y+46,rr.width-(ic.xMax+12-rr.x)-12,20),WeaponRegistry.ClassNames[idx],14,Color.white,TextAnchor.UpperLeft,1);
                int role=StarterRole[idx];
                Rect rbox=new Rect(ic.xMax+12,rr.y+70,rr.width-(ic.xMax+12-rr.x)-14,22);
                Gui.RoundRect(rbox,new Color(1,1,1,0.10f),11);
                MapIcons.Glyph(new Rect(rbox.x+7,rbox.y+5,12,12),RoleIcons[role],nc);
                Gui.TextFit(new Rect(rbox.x+24,rbox.y,rbox.width-30,rbox.height),RoleNames[role],12,Gui.GlassSub,TextAnchor.MiddleLeft,0);
                float sy=rr.y+104;
                StarterPips(new Rect(rr.x+16,sy,rr.width-32,18),"heart","Vida",Pips(w.MaxHp,starterMinHp,starterMaxHp),fx);
                StarterPips(new Rect(rr.x+16,sy+22,rr.width-32,18),"eye","Alcance",Pips(w.PreferredRange,starterMinRange,starterMaxRange),fx);
                // Difficulty becomes pips as StarterDiff*2-1, with level 3 lowered by one: 1→1,
                // 2→3, 3→4.
                StarterPips(new Rect(rr.x+16,sy+44,rr.width-32,18),"star","Dificuldade",StarterDiff[idx]*2-1+(StarterDiff[idx]==3?-1:0),fx);
                Color.RGBToHSV(fx,out float sh,out float ss,out float sv);
                // The button color keeps the weapon's hue but has saturation of at least 0.55 and
                // value of at most 0.95.
                Color stk=Color.HSVToRGB(sh,Mathf.Max(ss,0.55f),Mathf.Min(sv,0.95f));
                if(!picking && Gui.Button(new Rect(rr.x+14,rr.yMax-46,rr.width-28,36),"Escolher",stk,17)){starterPick=idx;starterPickT=0;Sfx.Play(Snd.UltCharge,0.55f,1.25f);}
                // GUI.color is restored after every card, so the fade alpha does not leak into the
                // next card or the tooltip.
                GUI.color=bgClr;
            }
        }
        // The tooltip is drawn after all cards so it sits on top of them.
        if(hover>=0)DrawStarterTooltip(hover,hoverR);
        if(picking)DrawStarterPick(x0,y0,cw,ch,pad,6);
    }
    void StarterPips(Rect r,string icon,string label,int n,Color fx){
        MapIcons.Glyph(new Rect(r.x,r.y+3,12,12),icon,new Color(1,1,1,0.75f));
        Gui.Text(new Rect(r.x+18,r.y-1,110,r.height),label,13,Gui.GlassSub,TextAnchor.MiddleLeft,0);
        // Five slots are right-aligned in the last 100 px of the row. The first n are filled, so
        // any n of 5 or more fills them all.
        for(int i=0;i<5;i++)Gui.RoundRect(new Rect(r.xMax-100+i*20+4,r.y+4,12,10),i<n?Color.Lerp(fx,Color.white,0.3f):new Color(1,1,1,0.14f),5);
    }

    /// <summary>
    /// The rows show Q and E from pools 0 and 1 and R from ability 3 as the ultimate. The panel
    /// sits right of the card and flips to the left if it would pass W-20. Its top is clamped to
    /// stay 20 px inside the screen.
    /// </summary>
    void DrawStarterTooltip(int i,Rect card){
        Weapon w=WeaponRegistry.Sample(i);
        Color fx=w.FxColor;
        string[] keys={"Q","E","R"};
        string[] names={w.PoolName(0),w.PoolName(1),w.AbilityNames[3]};
        string[] desc={FirstSentence(w.PoolDesc(0)),FirstSentence(w.PoolDesc(1)),FirstSentence(w.UltDesc)};
        float h=316,tw=380f;
        float tx=card.xMax+12;
        if(tx+tw>Gui.W-20)tx=card.x-tw-12;
        float ty=Mathf.Clamp(card.y-10,20,Gui.H-h-20);
        Rect tr=new Rect(tx,ty,tw,h);
        Gui.GlassPanel(tr,16);
        Gui.RoundRect(new Rect(tr.x+16,tr.y,tr.width-32,4),fx,2);
        Gui.Text(new Rect(tr.x+18,tr.y+14,tr.width-36,26),"HABILIDADES INICIAIS",15,Color.white,TextAnchor.UpperLeft,1);
        Gui.TextFit(new Rect(tr.x+18,tr.y+14,tr.width-36,26),w.Name,14,Color.Lerp(fx,Color.white,0.4f),TextAnchor.UpperRight,1);
        for(int k=0;k<3;k++){
            Rect sr=new Rect(tr.x+12,tr.y+50+k*86,tr.width-24,78);
            Gui.GlassRow(sr,false,false,12);
            Rect ic=new Rect(sr.x+10,sr.y+12,54,54); Gui.GlassInset(ic,10);
            // The ultimate row, k==2, uses the accent color for both its icon and its name.
            Texture2D t=SkillIcons.Get(names[k],k==2?Gui.Accent:fx);
            if(t!=null)GUI.DrawTexture(new Rect(ic.x+6,ic.y+6,42,42),t,ScaleMode.ScaleToFit,true);
            Gui.KeyCap(new Rect(ic.x-4,ic.yMax-16,20,20),keys[k]);
            Gui.TextFit(new Rect(ic.xMax+12,sr.y+8,sr.width-86,24),names[k],17,k==2?Gui.Accent:Color.white,TextAnchor.UpperLeft,1);
            Gui.Para(new Rect(ic.xMax+12,sr.y+32,sr.width-86,40),desc[k],12,new Color(1,1,1,0.72f));
        }
    }

    /// <summary>
    /// The timer advances only on Repaint, so the several OnGUI events per frame add time once. It
    /// uses unscaled time, so timeScale does not slow it. Over 0.45 seconds, ease moves the card
    /// from its grid slot to near the screen center and scales it up to 1.35.
    /// </summary>
    void DrawStarterPick(float x0,float y0,float cw,float ch,float gap,int cols){
        int i=starterPick;
        Weapon w=WeaponRegistry.Sample(i); Color fx=w.FxColor;
        if(Event.current.type==EventType.Repaint)starterPickT+=Time.unscaledDeltaTime;
        float t=starterPickT;
        float ease=Mathf.SmoothStep(0,1,Mathf.Clamp01(t/0.45f));
        // src uses the same grid formula as DrawStarter, so the card starts exactly where it was
        // drawn.
        var src=new Rect(x0+(i%cols)*(cw+gap),y0+(i/cols)*(ch+gap),cw,ch);
        var ctr=new Vector2(Gui.W/2f,Gui.H/2f-20);
        float sc=Mathf.Lerp(1f,1.35f,ease);
        Vector2 size=new Vector2(cw*sc,ch*sc);
        Vector2 pos2=Vector2.Lerp(src.center,ctr,ease);
        Rect dst=new Rect(pos2.x-size.x/2,pos2.y-size.y/2,size.x,size.y);
        // ondas de escolha
        for(int r=0;r<3;r++){
            // Three rings start at 0.35, 0.53 and 0.71 seconds. Each grows from 120 to 900 over
            // 0.9 seconds while fading, and is skipped outside its run.
            float rt=Mathf.Clamp01((t-0.35f-r*0.18f)/0.9f);
            if(rt<=0||rt>=1)continue;
            float rd=Mathf.Lerp(120,900,rt);
            Gui.RoundFrame(new Rect(ctr.x-rd/2,ctr.y-rd/2,rd,rd),new Color(fx.r,fx.g,fx.b,(1-rt)*0.8f),6f*(1-rt)+1,rd/2);
        }
        // burst ramps up from 0.3 to 0.6 seconds and down from 1.1 to 1.5 seconds. For example, at
        // t=1.3 it is 1*0.5=0.5.
        float burst=Mathf.Clamp01((t-0.3f)/0.3f)*Mathf.Clamp01((1.5f-t)/0.4f);
        if(burst>0.01f){
            // There are 12 rays, 30 degrees apart, turning at 40 degrees per second. The saved
            // matrix is restored before each ray because RotateAroundPivot builds on the current
            // GUI.matrix. It is restored after the loop too, so the card is not rotated.
            var m=GUI.matrix;
            for(int k=0;k<12;k++){
                GUI.matrix=m;
                GUIUtility.RotateAroundPivot(k*30f+t*40f,ctr*Gui.Scale);
                float rayLen=520f;
                float rw=(k%2==0)?10:5;
                Gui.Rect(new Rect(ctr.x-rw/2,ctr.y-rayLen,rw,rayLen),new Color(fx.r,fx.g,fx.b,0.22f*burst));
            }
            GUI.matrix=m;
        }
        // cartão do escolhido
        Gui.GlassPanel(dst,22);
        Gui.RoundFrame(dst,new Color(fx.r,fx.g,fx.b,0.95f),2.5f,22);
        // ícone + textos
        var itx=ItemIcons.Get(ItemGen.Starter(i));
        float ic=Mathf.Lerp(56,120,ease);
        float bob=Mathf.Sin(t*6f)*4*ease;
        if(itx!=null)GUI.DrawTexture(new Rect(dst.center.x-ic/2,dst.y+24+bob,ic,ic),itx,ScaleMode.ScaleToFit);
        Gui.TextFit(new Rect(dst.x+12,dst.y+34+ic,dst.width-24,40),w.Name.ToUpperInvariant(),Mathf.RoundToInt(Mathf.Lerp(20,30,ease)),Color.Lerp(fx,Color.white,0.4f),TextAnchor.UpperCenter,2);
        Gui.TextFit(new Rect(dst.x+12,dst.y+72+ic,dst.width-24,26),WeaponRegistry.ClassNames[i],18,Color.white,TextAnchor.UpperCenter,1);
        // The sound plays once, on the repaint where t crosses 0.4. The previous value is t minus
        // the delta that was just added.
        if(Event.current.type==EventType.Repaint && t>0.4f && t-Time.unscaledDeltaTime<=0.4f)Sfx.Play(Snd.Victory,0.5f,1.35f);
        // starterPick is cleared before ChooseStarter so the overlay stops drawing on the next GUI
        // pass.
        if(t>=1.5f){
            starterPick=-1;
            ChooseStarter(i);
        }
    }
    void ChooseStarter(int w){
        // The starter item is added to the save and equipped by uid into slot w. chosenStart keeps
        // CheckStarter from reopening the picker. Stats and equipment refresh only if the switch
        // actually left the player on weapon w.
        Item it=ItemGen.Starter(w); Save.AddItem(it);
        Save.weaponEquip[w]=it.uid;
        Save.chosenStart=true;
        showStarter=false;
        SwitchToWeapon(w);
        if(player!=null && player.weaponId==w){ApplyStats(true);RefreshEquipment();}
        Fx.Banner(WeaponRegistry.Names[w].ToUpperInvariant(),"sua jornada começa aqui  •  libere mais habilidades na árvore (K)",WeaponRegistry.Sample(w).FxColor,3f);
        WorldSave.Save();
        if(player!=null)StartCoroutine(StarterShowcase(WeaponRegistry.Sample(w).FxColor));
    }
    System.Collections.IEnumerator StarterShowcase(Color fx){
        // The player is checked again after the 1.1 second scaled wait because it may have been
        // destroyed meanwhile.
        if(player==null)yield break;
        Vector3 p=player.transform.position;
        player.Pose(new Vector3(-165,15,0),new Vector3(-30,-10,0),new Vector3(-10,0,0),14);
        Fx.Pillar(p,fx,9f,1.4f,0.8f);
        for(int r=0;r<3;r++)Fx.Ring(p,0.3f+r*0.4f,r==1?Color.white:fx,36,8f+r*3f,0.15f+r*0.2f,0.25f,0.6f);
        Fx.Burst(p+Vector3.up*1f,fx,26,7f,0.16f,0.8f,4f,1.2f,Color.white);
        Sfx.Play(Snd.Rune,0.7f,1.1f,0.06f);
        yield return new WaitForSeconds(1.1f);
        if(player!=null)player.ClearPose();
    }

    // ============================== ARMAZÉM ======================================
    void BuildWarehouse(){
        // The building is made of blocks from SB, given as center x, base y, center z, then size
        // and color. The front wall is two 3.8-wide pieces at ±3.6, spanning 1.7 to 5.5 on each
        // side. That leaves a 3.4-wide doorway, which the 3.4-wide lintel at the top closes.
        Vector3 c=WarehousePos;
        float W=11,D=8,H=4.6f;
        Color wood1=C("8a6040"),wood2=C("6a4628"),paint=C("7a8a5a");
        SB(c.x,0,c.z,W+1,0.3f,D+1,paint,true,false);                     // base
        SB(c.x,0.3f,c.z+D/2,W,H,0.5f,C("8a6040"),true,false);           // fundo
        SB(c.x-W/2,0.3f,c.z,0.5f,H,D,C("8a6040"),true,false);           // lateral E
        SB(c.x+W/2,0.3f,c.z,0.5f,H,D,C("8a6040"),true,false);           // lateral D
        SB(c.x-3.6f,0.3f,c.z-D/2,3.8f,H,0.5f,C("8a6040"),true,false);   // frente esq.
        SB(c.x+3.6f,0.3f,c.z-D/2,3.8f,H,0.5f,C("8a6040"),true,false);   // frente dir.
        SB(c.x,0.3f+H-1,c.z-D/2,3.4f,1,0.5f,C("8a6040"),true,false);    // verga da porta
        // pilares
        foreach(float sx in new float[]{-1,1})foreach(float sz in new float[]{-1,1})SB(c.x+sx*W/2,0.3f,c.z+sz*D/2,0.7f,H+0.3f,0.7f,wood2,true,false);
        // telhado em degraus
        for(int i=0;i<4;i++)SB(c.x,0.3f+H+i*0.5f,c.z,W+1.2f-i*2.4f,0.5f,D+1.2f-i*1.8f,i%2==0?C("b85a3a"):C("c86a4a"),false,false);
        SB(c.x,0.3f+H-0.25f,c.z-D/2-0.3f,W+0.8f,0.25f,0.4f,C("d9b75a"),false,false); // friso dourado
        // placa
        SB(c.x,0.3f+H+0.2f,c.z-D/2-0.45f,3.2f,0.9f,0.15f,wood1,false,false);
        SB(c.x,0.3f+H+0.45f,c.z-D/2-0.55f,1.0f,0.4f,0.05f,C("1a2230"),false,true);
        // pilhas de caixotes e barricas
        for(int i=0;i<6;i++){
            // Six crates form a 3 by 2 grid at x offsets -4, -2.6 and -1.2 and z offsets 2.4 and
            // 1.0. Each has a lid at height 1.4, on top of the 0.3 base and 1.1 crate.
            float bx=c.x-4+(i%3)*1.4f,bz=c.z+2.4f-(i/3)*1.4f;
            string col=(i%3==0)?"a87a50":(i%3==1)?"8a6040":"b88a5a";
            SB(bx,0.3f,bz,1.2f,1.1f,1.2f,C(col),true,false);
            SB(bx,1.4f,bz,1.25f,0.12f,1.25f,wood2,false,false);
        }
        for(int i=0;i<3;i++){
            float bx=c.x+4,bz=c.z+2.6f;
            // Three crates stack 1.1 apart in height, and the color index is shifted by one
            // against the grid crates.
            SB(bx,0.3f+i*1.1f,bz,1.1f,1.05f,1.1f,C(((i+1)%3==0)?"a87a50":((i+1)%3==1)?"8a6040":"b88a5a"),true,false);
        }
        // tochas das laterais
        foreach(float sx in new float[]{-1,1}){
            SB(c.x+sx*2.3f,0,c.z-D/2-1.6f,0.9f,1.2f,0.9f,wood2,true,false);
            SB(c.x+sx*2.3f,1.2f,c.z-D/2-1.6f,0.95f,0.1f,0.95f,C("d9b75a"),false,false);
        }
        // The night light sits in front of the doorway, between the two torch stands.
        AddNightLight(new Vector3(c.x,SkyY+3.4f,c.z-D/2-1),C("ffe0a0"),9f,1.1f);
        // guardião
        MakeNpc("Guardião Bruno","Armazém",new Vector3(c.x+1.2f,SkyY,c.z-D/2-1.4f),
            new CharacterLook{gender=0,hairStyle=1,skin=2,eyeStyle=1,outfitStyle=14,accessory=27,hairO=C("c8c0b0"),outfitO=C("6a4628"),accentO=C("d9b75a"),eyeO=C("3a5a30")},
            OpenStorageDialog);
        // cofre ao lado da porta
        interactables.Add(new Interactable{pos=new Vector3(c.x-1.4f,SkyY,c.z-D/2-1),radius=2.0f,prompt="Abrir o armazém",use=OpenStorage});
    }
    void OpenStorageDialog(){
        var d=new Dialog(){title="Guardião Bruno  -  Armazém",color=C("d9b75a")};
        // The text shows the current count against storageSize, read when the dialog opens.
        d.text="Seus tesouros ficam seguros aqui, viajante. O armazém guarda até "+Save.storageSize+" itens e é só seu.\nGuardados: "+Save.storage.Count+"/"+Save.storageSize;
        // The dialog is closed before the storage opens.
        d.Add("Abrir o armazém",()=>{ Close(); OpenStorage(); });
        d.Add("Fechar",Close);
        dialog=d;
    }
    void OpenStorage(){
        // Opening storage clears the other panel flags so only storage is shown. Both scroll
        // positions reset to the top.
        showStorage=true; showInv=showForge=showRuneTable=showCompanions=showSocial=false;
        storageScrollL=storageScrollR=Vector2.zero;
        Sfx.Play(Snd.Loot,0.5f,0.9f);
    }
}
}
