using System;
using System.Web;
using System.Web.Mvc;
using CaldaBex.Common;
using CaldaBex.Common.Utils;
using CaldaBex.BLL;
using CaldaBex.Models;
using CaldaBex.Data;

namespace CaldaBex.Controllers {
	/// <summary>
	/// 用户
	/// </summary>
	public class UserController:_ControllerBase {
		/// <summary>
		/// 构造函数
		/// </summary>
		public UserController() {
			if (!this.Switch.IsLogin)
				System.Web.HttpContext.Current.Response.Redirect(this.Paths.Login);

		}

		/// <summary>
		/// 个人页
		/// </summary>
		/// <returns></returns>
		public ActionResult Home() {
			try {
				return View(this.WebTheme("User/Home"));
			} catch (Exception x) {
				return this.RenderErrorPage(x);
			}
		}
		/// <summary>
		/// 修改个人页信息
		/// </summary>
		/// <param name="p"></param>
		/// <returns></returns>
		[HttpPost]
		public ActionResult Home(FormCollection p) {
			try {
				using (BLLUser wh = new BLLUser()) {
					var lu = wh.UpdateUserInfo(this.LoginUser.Guid, p["nickname"], p["idcard"], p["mobile"], p["realname"], this.Request.Files["face"]);
					if (lu.IsSuccess)
						return this.RenderSuccessPage(lu.Message, this.Paths.Home);
					else
						return this.RenderWarningPage(lu.Message);
				}
			} catch (Exception x) {
				return this.RenderErrorPage(x);
			}

		}

		/// <summary>
		/// 修改密码
		/// </summary>
		/// <returns></returns>
		public ActionResult Password() {
			try {
				return View(this.WebTheme("User/Password"));
			} catch (Exception x) {
				return this.RenderErrorPage(x);
			}
		}

		/// <summary>
		/// 修改密码
		/// </summary>
		/// <param name="p"></param>
		/// <returns></returns>
		[HttpPost]
		public ActionResult Password(FormCollection p) {
			try {
				using (BLLUser wh = new BLLUser()) {
					var lu = wh.UpdateUserPassword(this.LoginUser.Guid, p["oldpwd"], p["newpwd"], p["chkpwd"]);
					if (lu.IsSuccess)
						return this.RenderSuccessPage(lu.Message, this.Paths.UserHome);
					else
						return this.RenderWarningPage(lu.Message);
				}
			} catch (Exception x) {
				return this.RenderErrorPage(x);
			}

		}

		/// <summary>
		/// 收藏主题列表
		/// </summary>
		/// <returns></returns>
		public ActionResult Fav(string guid, string delguid) {
			try {
				using (BLLUser wh = new BLLUser()) {

					//收藏
					if (!string.IsNullOrWhiteSpace(guid)) {
						var lu = wh.UpdateUserFav(this.LoginUser.Guid, new Guid(guid));
						if (lu.IsSuccess)
							return Redirect(this.Paths.UserFav);
						else
							return RenderWarningPage(lu.Message);
					}

					//删除
					else if (!string.IsNullOrWhiteSpace(delguid)) {
						var lu = wh.DeleteUserFav(this.LoginUser.Guid, new Guid(delguid));
						if (lu.IsSuccess)
							return RenderSuccessPage(lu.Message, this.Paths.UserFav);
						else
							return RenderWarningPage(lu.Message);

					}

					else {
						var ltp = wh.SelectUserFaTbTopic(this.LoginUser.Guid, true, this.TempPageSize, this.PageCurr);
						return View(this.WebTheme("User/Fav"), new M_UserFav() {
							Global = this.GlobalModel,
							TopicList = ltp.ResultModel,
							Pager = new PagerUtil().Make(ltp.ListNumber, this.PageCurr, this.TempPageSize, this.Paths.UserFav + "?page={0}")
						});

					}

				}
			} catch (Exception x) {
				return this.RenderErrorPage(x);
			}
		}



		/// <summary>
		/// 用户提醒列表
		/// </summary>
		/// <param name="delGuid"></param>
		/// <returns></returns>
		public ActionResult Remind(string delGuid) {
			try {
				using (BLLUser wh = new BLLUser()) {
					//删除
					if (!string.IsNullOrWhiteSpace(delGuid)) {
						var lu = wh.DeleteRemind(this.LoginUser.Guid, new Guid(delGuid));
						if (lu.IsSuccess)
							return RenderSuccessPage(lu.Message, this.Paths.UserRemind);
						else
							return RenderWarningPage(lu.Message);

					}

					//其它 
					else {
						var ltp = wh.SelectRemind(this.LoginUser.Guid, this.TempPageSize, this.PageCurr);
						return View(this.WebTheme("User/Remind"), new M_UserRemind() {
							Global = this.GlobalModel,
							RemindList = ltp.ResultModel,
							Pager = new PagerUtil().Make(ltp.ListNumber, this.PageCurr, this.TempPageSize, this.Paths.UserRemind + "?page={0}")
						});

					}

				}
			} catch (Exception x) {
				return this.RenderErrorPage(x);
			}
		}



		/// <summary>
		///提醒改为已读
		/// </summary>
		/// <param name="guid"></param>
		/// <returns></returns>
		public ActionResult RemindRead(string guid) {
			try {
				using (BLLUser wh = new BLLUser()) {
					var lu = wh.RemindReaded(this.LoginUser.Guid, new Guid(guid));
					if (lu.IsSuccess)
						return Redirect(lu.ResultModel.Url);
					else
						return RenderWarningPage(lu.Message);
				}
			} catch (Exception x) {
				return this.RenderErrorPage(x);
			}
		}


		/// <summary>
		/// 我发表的
		/// </summary>
		/// <param name="delguid"></param>
		/// <returns></returns>
		public ActionResult TopicList(string delguid) {
			try {
				using (BLLMessage wh = new BLLMessage()) {

					//删除
					if (!string.IsNullOrWhiteSpace(delguid)) {
						var lu = wh.DeleteTopic(new Guid(delguid), this.LoginUser.Guid);
						if (lu.IsSuccess)
							return RenderSuccessPage(lu.Message, this.Paths.UserTopicList);
						else
							return RenderWarningPage(lu.Message);

					}

					//列表 
					else {
						var ltp = wh.SelectTopic(null, this.LoginUser.Guid, null, null, this.TempPageSize, this.PageCurr, BLL.OrderMode.New);
						return View(this.WebTheme("User/TopicList"), new M_UserTopicList() {
							Global = this.GlobalModel,
							TopicList = ltp.ResultModel,
							Pager = new PagerUtil().Make(ltp.ListNumber, this.PageCurr, this.TempPageSize, this.Paths.UserTopicList + "?page={0}")
						});

					}

				}
			} catch (Exception x) {
				return this.RenderErrorPage(x);
			}
		}


		/// <summary>
		/// 发表主题
		/// </summary>
		/// <returns></returns>
		[HttpGet]
		public ActionResult TopicPost(string par) {
			try {

				//投注时限
				if (this.LoginUser.PostEnableTime > DateTime.Now) {
					return this.RenderWarningPage(string.Format("您在 {0} 后才可撰写信息", this.LoginUser.PostEnableTime));
				}



				using (BLLMessage wh = new BLLMessage()) {

					if (string.IsNullOrWhiteSpace(par)) {


						return View(this.WebTheme("User/TopicPost"), new M_UserTopicPost() {
							Global = this.GlobalModel,
							TopicInfo = new TbTopic()
						});
					}
					else {
						var lu = wh.GetTopic(new Guid(par), null);
						if (lu.IsSuccess) {

							//修改时限
							int edtHours = this.Cfg.GetInt(SettingConfigValue.EditTimeHours);
							if (lu.ResultModel.UserGuid != this.LoginUser.Guid || lu.ResultModel.PostTime.AddHours(edtHours) < DateTime.Now) {
								//不属于此被户或已超过修改时限
								return RenderWarningPage("此信息不属于您或已超过修改时限（" + edtHours + " 小时内可修改）");

							}

							return View(this.WebTheme("User/TopicPost"), new M_UserTopicPost() {
								Global = this.GlobalModel,
								TopicInfo = lu.ResultModel
							});
						}
						else
							return RenderWarningPage(lu.Message);
					}
				}
			} catch (Exception x) {
				return this.RenderErrorPage(x);
			}
		}


		/// <summary>
		/// 发表主题
		/// </summary>
		/// <returns></returns>
		[HttpPost]
		[ValidateInput(false)]
		public ActionResult TopicPost(M_UserTopicPost p, string vc) {
			try {

				//投注时限
				if (this.LoginUser.PostEnableTime > DateTime.Now) {
					return this.RenderWarningPage(string.Format("您在 {0} 后才可发表主题", this.LoginUser.PostEnableTime));
				}


				if (new ValidateCodeUtil().CheckCode(vc)) {
					using (BLLMessage wh = new BLLMessage()) {
						if (p.TopicInfo.Guid == Guid.Empty) {
							var lu = wh.InsertTopic(p.TopicInfo.ClassGuid, p.TopicInfo.Topic, p.TopicInfo.Content, p.TopicInfo.GoldsPrice, p.TopicInfo.PointsPrice, this.LoginUser.Guid);
							if (lu.IsSuccess)
								return RenderSuccessPage(lu.Message);
							else
								return RenderWarningPage(lu.Message);
						}
						else {
							var lu = wh.GetTopic(p.TopicInfo.Guid, null);
							if (lu.IsSuccess) {
								//修改时限
								int edtHours = this.Cfg.GetInt(SettingConfigValue.EditTimeHours);
								if (lu.ResultModel.UserGuid != this.LoginUser.Guid || lu.ResultModel.PostTime.AddHours(edtHours) < DateTime.Now) {
									//不属于此被户或已超过修改时限
									return RenderWarningPage("此信息不属于您或已超过修改时限（" + edtHours + " 小时内可修改）");

								}

								var lu2 = wh.UpdateTopic(p.TopicInfo.Guid, p.TopicInfo.Topic, p.TopicInfo.Content, p.TopicInfo.GoldsPrice, p.TopicInfo.PointsPrice, this.LoginUser.Guid);
								if (lu2.IsSuccess)
									return RenderSuccessPage(lu2.Message, this.Paths.UserTopicPost(p.TopicInfo.Guid));
								else
									return RenderWarningPage(lu2.Message);

							}
							else
								return RenderWarningPage(lu.Message);
						}

					}

				}
				else
					return RenderWarningPage("请输入验证码");
			} catch (Exception x) {
				return this.RenderErrorPage(x);
			}
		}




		/// <summary>
		/// 购买信息
		/// </summary>
		/// <param name="guid"></param>
		/// <returns></returns>
		[HttpPost]
		public ActionResult TopicBuy(string guid) {
			try {
				using (BLLMessage wh = new BLLMessage()) {
					var lu = wh.Buy(new Guid(guid), this.LoginUser.Guid);
					if (lu.IsSuccess)
						return RenderSuccessPage(lu.Message);
					else
						return RenderWarningPage(lu.Message);

				}
			} catch (Exception x) {
				return this.RenderErrorPage(x);
			}
		}


		/// <summary>
		/// 提交评论
		/// </summary>
		/// <param name="par"></param>
		/// <param name="content"></param>
		/// <param name="vc"></param>
		/// <returns></returns>
		[HttpPost]
		[ValidateInput(false)]
		public ActionResult ReviewPost(string par, string content, string vc) {
			try {

				//评论时限
				if (this.LoginUser.PostEnableTime > DateTime.Now) {
					return this.RenderWarningPage(string.Format("您在 {0} 后才可提交评论", this.LoginUser.PostEnableTime));
				}


				if (new ValidateCodeUtil().CheckCode(vc)) {
					using (BLLMessage wh = new BLLMessage()) {
						var lu = wh.InsertReview(new Guid(par), content, this.LoginUser.Guid);
						if (lu.IsSuccess)
							return RenderSuccessPage(lu.Message);
						else
							return RenderWarningPage(lu.Message);
					}
				}
				else
					return RenderWarningPage("请输入验证码");
			} catch (Exception x) {
				return this.RenderErrorPage(x);
			}
		}


		/// <summary>
		/// 提交评论（JSON）
		/// </summary>
		/// <param name="topicGuid"></param>
		/// <param name="content"></param>
		/// <param name="vc"></param>
		/// <returns></returns>
		[HttpPost]
		[ValidateInput(false)]
		public JsonResult ReviewPostJson(string topicGuid, string content, string vc) {
			try {

				//评论时限
				if (this.LoginUser.PostEnableTime > DateTime.Now) {
					return Json(new { Message = string.Format("您在 {0} 后才可提交评论", this.LoginUser.PostEnableTime), IsSuccess = false });
				}


				if (new ValidateCodeUtil().CheckCode(vc)) {
					using (BLLMessage wh = new BLLMessage()) {
						var lu = wh.InsertReview(new Guid(topicGuid), content, this.LoginUser.Guid);
						if (lu.IsSuccess)
							return Json(new { Message = lu.Message, IsSuccess = true });
						else
							return Json(new { Message = lu.Message, IsSuccess = false });
					}
				}
				else
					return Json(new { Message = "请输入验证码", IsSuccess = false });
			} catch (Exception x) {
				return Json(new { Message = x.Message, IsSuccess = false });
			}
		}


	}

}
