/*
 * Rotates this transform around x and z from one-finger drags, with inertia after release. While
 * the finger moves, each delta adds degrees to the euler angles, clamped to a few degrees either
 * side of zero. On release, the speed, slope and direction of the whole gesture are stored. While
 * that speed stays positive, Update makes a point along the line each frame, moveScene applies it
 * like a drag, and the speed falls by subSpeed per second. Touches over NGUI colliders and
 * multi-touch stop the motion, and the DragEnable event turns input off or on.
 */
using UnityEngine;
using System.Collections;
using System;

public class DragScene : MonoBehaviourX
{

	bool isEnable=true;
	
	Vector3 preV = Vector3.zero;
	private bool isMoving;
	private static DragScene ds;
	public static DragScene Ins()
	{
		return ds;
	}
	void Start ()
	{
		ds = this;
		//物体匀速运动
		float screenlength = Screen.height > Screen.width ? Screen.height : Screen.width;
		// Deceleration in pixels per second squared: with 1280 as the longer side it is 256, so a
		// 1000 px/s fling coasts about 3.9 s unless a clamp stops it.
		subSpeed = (0.2f)*screenlength;
		scope.Listen("DragEnable",OnDragEnable);
	}
	public void OnDragEnable(object[] args)
	{
		isEnable = (bool)args[0];
	}
	public bool IsMoving()
	{
		return isMoving;
	}
	Vector3 nowPos = Vector3.zero;
	public bool IsDraged()
	{
		// True when the finger, or the inertia point, is more than 10 pixels from where the touch
		// began.
		var moveDistance = Vector3.Distance(nowPos,prePos);
		if(moveDistance <= 10)
		{
			return false;
		}
		return true;
	}
	Vector3 prePos = Vector3.zero;
	
	Vector3 offsetV = Vector3.zero;
	float subSpeed;
	
	float startMoveTime;
	int xf=1,yf=1;
	float offsetSpeed;
	float moveDistance;
	float k;
	public Vector2 GetOffsetV2(Vector2 endPoint,double slope,double distance)
	{
		// The degree conversion with 3.14 is undone just below, so x and y are cos and sin of
		// atan(k) times distance. Signs come from xf/yf because atan loses the quadrant; k=1 and
		// distance 10 move about 7.07 on each axis.
		double k = slope;
		double radian = System.Math.Atan(k);
		double angle = radian / 3.14 * 180;
		
		//垂直长度
		double y = System.Math.Sin(angle*3.14/180);
		
		y = y*distance;
		//水平
		double x = System.Math.Cos(angle*3.14/180);
		
		x = x*distance;
		//起点
		double Newy = endPoint.y + System.Math.Abs(y)*yf;
		double Newx = endPoint.x + System.Math.Abs(x)*xf;
		return new Vector2((float)Newx,(float)Newy);
	}
	void Update ()
	{
		if(!isEnable)
		{
			return;
		}
		if(Input.touchCount == 1)
		{
			//单点屏幕
			var t = Input.GetTouch(0);

			if(t.phase == TouchPhase.Began)
			{
				preV = t.position;
				prePos = t.position;
				nowPos = t.position;
				
				startMoveTime = Time.time;
				offsetSpeed = 0;
			}
			else if(t.phase == TouchPhase.Moved)
			{
				// A move over an NGUI collider kills inertia and leaves the rotation untouched.
				if(UICamera.Raycast(t.position) == true)
				{
					offsetSpeed = 0;
					return;
				}
				isMoving = true;
				//记录手指起始坐标
				if(preV == Vector3.zero)
				{
					preV = t.position;
				}else{
					//手指目前坐标
					Vector3 NowV3 = t.position;
					//手指位移
					offsetV = NowV3-preV;
					//更新手指位移
					preV = t.position;
					nowPos = t.position;
					//手指位移角度
					float offsetVX = offsetV.x/(Screen.width/11f);
					// A full screen width of drag turns 11 degrees about z; a full height turns 15
					// degrees about x, inverted.
					float offsetVY = -(offsetV.y/(Screen.height/15f));
					
					var tempV3 = new Vector3(offsetVY+transform.rotation.eulerAngles.x,0,offsetVX+transform.rotation.eulerAngles.z);
					
					// Euler angles read as 0..360, so these checks keep z within 355..5 through
					// zero and x within 356..2. For example, z at 4 plus a 2-degree drag gives 6,
					// which is clamped to 5.
					if(offsetVX<0 && tempV3.z > 180 && tempV3.z < 355)
					{
						tempV3.z = 355;
					}
					if(offsetVX>0 && tempV3.z < 180 && tempV3.z > 5)
					{
						tempV3.z = 5;
					}
					if(offsetVY<0 && tempV3.x > 180 && tempV3.x < 356)
					{
						tempV3.x = 356;
					}
					if(offsetVY>0 && tempV3.x < 180 && tempV3.x > 2)
					{
						tempV3.x = 2;
					}
					transform.rotation = Quaternion.Euler(tempV3) ;
					
				}
			}
			else if(t.phase == TouchPhase.Ended)
			{
				if(UICamera.Raycast(t.position) == true)
				{
					offsetSpeed = 0;
					isMoving = false;
					return;
				}
				//这里判断屏幕滑动方向，计算速度
				double dragTime = 	Time.time - startMoveTime;
				Vector3 endPos = t.position;
				moveDistance = Vector3.Distance(endPos,prePos);
				// The slope runs from touch start to release; a vertical swipe gives an infinite
				// k, which atan turns into a purely vertical step.
				k = (prePos.y - endPos.y) / (prePos.x - endPos.x);
				Vector2 dir = endPos - prePos;
				if(dir.x>=0)
				{
					//向右滑动
					xf = 1;
				}
				else{
					//向左
					xf = -1;
				}
				if(dir.y>=0)
				{
					//向上滑动
					yf = 1;
				}
				else{
					//向下
					yf = -1;
				}
				// The average speed over the whole gesture in pixels per second; a tap with no
				// movement gives 0, so no inertia runs.
				offsetSpeed = (float)(moveDistance/dragTime);
				
				isMoving = false;
			}
			
		}
		else if(Input.touchCount > 1)
		{
			//多点屏幕
			offsetSpeed = 0;

			isMoving = false;
		}
		
		if(offsetSpeed>0)
		{
			//根据速度进行位移
			Vector2 MoveV2 = GetOffsetV2(nowPos,k,offsetSpeed*Time.deltaTime*0.4);			
			//记录滑动距离
			moveDistance = moveDistance+offsetSpeed*Time.deltaTime;

			moveScene(MoveV2);
			
			offsetSpeed =	offsetSpeed-subSpeed*Time.deltaTime;
			
		}
	}
	//位移摄像机
	public void moveScene( Vector3 moveV )
	{
		nowPos = moveV;
		offsetV = moveV-preV;
		preV = moveV;
		float offsetVX = offsetV.x/(Screen.width/11f);
		float offsetVY = -(offsetV.y/(Screen.height/15f));
		
		var tempV3 = new Vector3(offsetVY+transform.rotation.eulerAngles.x,0,offsetVX+transform.rotation.eulerAngles.z);
		
		// Same clamps as the touch path but with 356/4 and 356/1, and reaching any limit also
		// zeroes offsetSpeed to end the inertia.
		if(offsetVX<0 && tempV3.z > 180 && tempV3.z < 356)
		{
			tempV3.z = 356;
			offsetSpeed = 0;
		}
		if(offsetVX>0 && tempV3.z < 180 && tempV3.z > 4)
		{
			tempV3.z = 4;

			offsetSpeed = 0;
		}
		if(offsetVY<0 && tempV3.x > 180 && tempV3.x < 356)
		{
			tempV3.x = 356;
			offsetSpeed = 0;
		}
		if(offsetVY>0 && tempV3.x < 180 && tempV3.x > 1)
		{
			tempV3.x = 1;
			offsetSpeed = 0;
		}
		transform.rotation = Quaternion.Euler(tempV3) ;
	}
	/// <summary>
	/// A mouse version of the drag, stepping every 0.01 s while the left button is held; its limits
	/// match moveScene, but it never touches offsetSpeed.
	/// </summary>
	System.Collections.IEnumerator WaitForTime()
	{
		isMoving = true;
		while(Input.GetMouseButton(0))
		{
			
			nowPos = Input.mousePosition;
			if(preV == Vector3.zero)
			{
				preV = Input.mousePosition;
			}else{
				offsetV = Input.mousePosition-preV;
				preV = Input.mousePosition;
				float offsetVX = offsetV.x/(Screen.width/11f);
				float offsetVY = -(offsetV.y/(Screen.height/15f));
				var tempV3 = new Vector3(offsetVY+transform.rotation.eulerAngles.x,0,offsetVX+transform.rotation.eulerAngles.z);
				
				if(offsetVX<0 && tempV3.z > 180 && tempV3.z < 356)
				{
					tempV3.z = 356;
				}
				if(offsetVX>0 && tempV3.z < 180 && tempV3.z > 4)
				{
					tempV3.z = 4;
				}
				if(offsetVY<0 && tempV3.x > 180 && tempV3.x < 356)
				{
					tempV3.x = 356;
				}
				if(offsetVY>0 && tempV3.x < 180 && tempV3.x > 1)
				{
					tempV3.x = 1;
				}
				transform.rotation = Quaternion.Euler(tempV3) ;
				yield return new WaitForSeconds(0.01f);
			}
		}
	}
}
