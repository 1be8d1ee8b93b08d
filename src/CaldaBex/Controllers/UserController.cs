/*
 * Handles the member area: profile and password changes, favourites, reminders, the member's own
 * topics, posting and editing topics, buying topics and posting reviews. Every action reads
 * LoginUser, which the constructor guards by redirecting visitors who are not logged in to the
 * login page. Actions hand the work to BLLUser or BLLMessage inside a using block, turn a
 * successful result into the success page or a redirect and a failed one into the warning page,
 * and catch any exception, such as a malformed guid string, into the error page or, for the JSON
 * action, a failure object.
 */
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
			// Runs before any action; the one-argument Response.Redirect ends the response, so the
			// actions below can rely on Switch.IsLogin being true.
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
				using (BLLUser bll = new BLLUser()) {
					// Profile text fields go through exactly as posted along with the uploaded
					// file from the form field named face; success links back to the site home.
					var result = bll.UpdateUserInfo(this.LoginUser.Guid, p["nickname"], p["idcard"], p["mobile"], p["realname"], this.Request.Files["face"]);
					if (result.IsSuccess)
						return this.RenderSuccessPage(result.Message, this.Paths.Home);
					else
						return this.RenderWarningPage(result.Message);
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
				using (BLLUser bll = new BLLUser()) {
					// The controller does no checks of its own on the old, new and confirmation
					// password fields; all three are passed as posted, and success links to the
					// member home.
					var result = bll.UpdateUserPassword(this.LoginUser.Guid, p["oldpwd"], p["newpwd"], p["chkpwd"]);
					if (result.IsSuccess)
						return this.RenderSuccessPage(result.Message, this.Paths.UserHome);
					else
						return this.RenderWarningPage(result.Message);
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
				using (BLLUser bll = new BLLUser()) {

					//收藏
					if (!string.IsNullOrWhiteSpace(guid)) {
						// A guid parameter adds that topic to favourites and takes precedence over
						// delguid; new Guid throws on malformed text, which lands in the catch and
						// shows the error page.
						var result = bll.UpdateUserFav(this.LoginUser.Guid, new Guid(guid));
						if (result.IsSuccess)
							return Redirect(this.Paths.UserFav);
						else
							return RenderWarningPage(result.Message);
					}

					//删除
					else if (!string.IsNullOrWhiteSpace(delguid)) {
						// Deleting shows a success page linking back to the favourites list,
						// whereas adding redirects straight to it.
						var result = bll.DeleteUserFav(this.LoginUser.Guid, new Guid(delguid));
						if (result.IsSuccess)
							return RenderSuccessPage(result.Message, this.Paths.UserFav);
						else
							return RenderWarningPage(result.Message);

					}

					else {
						// With neither parameter the favourites for the requested page are listed,
						// and the pager gets a URL template whose {0} receives a page number.
						var listResult = bll.SelectUserFavTopic(this.LoginUser.Guid, true, this.TempPageSize, this.PageCurr);
						return View(this.WebTheme("User/Fav"), new M_UserFav() {
							Global = this.GlobalModel,
							TopicList = listResult.ResultModel,
							Pager = new PagerUtil().Make(listResult.ListNumber, this.PageCurr, this.TempPageSize, this.Paths.UserFav + "?page={0}")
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
				using (BLLUser bll = new BLLUser()) {
					//删除
					if (!string.IsNullOrWhiteSpace(delGuid)) {
						// Deletion is given both the reminder id and the current user's id.
						var result = bll.DeleteRemind(this.LoginUser.Guid, new Guid(delGuid));
						if (result.IsSuccess)
							return RenderSuccessPage(result.Message, this.Paths.UserRemind);
						else
							return RenderWarningPage(result.Message);

					}

					//其它 
					else {
						var listResult = bll.SelectRemind(this.LoginUser.Guid, this.TempPageSize, this.PageCurr);
						return View(this.WebTheme("User/Remind"), new M_UserRemind() {
							Global = this.GlobalModel,
							RemindList = listResult.ResultModel,
							Pager = new PagerUtil().Make(listResult.ListNumber, this.PageCurr, this.TempPageSize, this.Paths.UserRemind + "?page={0}")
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
				using (BLLUser bll = new BLLUser()) {
					// On success the browser goes to the URL stored on the returned reminder; guid
					// is parsed without a blank check, so a missing value throws and shows the
					// error page.
					var result = bll.RemindReaded(this.LoginUser.Guid, new Guid(guid));
					if (result.IsSuccess)
						return Redirect(result.ResultModel.Url);
					else
						return RenderWarningPage(result.Message);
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
				using (BLLMessage bll = new BLLMessage()) {

					//删除
					if (!string.IsNullOrWhiteSpace(delguid)) {
						// Here the topic id comes first and the user id second, the reverse of the
						// BLLUser calls above.
						var result = bll.DeleteTopic(new Guid(delguid), this.LoginUser.Guid);
						if (result.IsSuccess)
							return RenderSuccessPage(result.Message, this.Paths.UserTopicList);
						else
							return RenderWarningPage(result.Message);

					}

					//列表 
					else {
						// Lists topics for the current user in OrderMode.New order with the shared
						// page size and requested page number.
						var listResult = bll.SelectTopic(null, this.LoginUser.Guid, null, null, this.TempPageSize, this.PageCurr, BLL.OrderMode.New);
						return View(this.WebTheme("User/TopicList"), new M_UserTopicList() {
							Global = this.GlobalModel,
							TopicList = listResult.ResultModel,
							Pager = new PagerUtil().Make(listResult.ListNumber, this.PageCurr, this.TempPageSize, this.Paths.UserTopicList + "?page={0}")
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
					// Reached while PostEnableTime is still in the future; the same block guards
					// the POST handler and both review actions.
					return this.RenderWarningPage(string.Format("您在 {0} 后才可撰写信息", this.LoginUser.PostEnableTime));
				}



				using (BLLMessage bll = new BLLMessage()) {

					if (string.IsNullOrWhiteSpace(par)) {


						// A blank par opens the editor on a freshly constructed TbTopic.
						return View(this.WebTheme("User/TopicPost"), new M_UserTopicPost() {
							Global = this.GlobalModel,
							TopicInfo = new TbTopic()
						});
					}
					else {
						var result = bll.GetTopic(new Guid(par), null);
						if (result.IsSuccess) {

							//修改时限
							int edtHours = this.Cfg.GetInt(SettingConfigValue.EditTimeHours);
							// Editing is refused when the topic belongs to another user or its
							// edit window has passed: with EditTimeHours 24, a topic posted at
							// 10:00 stays editable until 10:00 the next day and is refused a
							// minute later.
							if (result.ResultModel.UserGuid != this.LoginUser.Guid || result.ResultModel.PostTime.AddHours(edtHours) < DateTime.Now) {
								//不属于此被户或已超过修改时限
								return RenderWarningPage("此信息不属于您或已超过修改时限（" + edtHours + " 小时内可修改）");

							}

							return View(this.WebTheme("User/TopicPost"), new M_UserTopicPost() {
								Global = this.GlobalModel,
								TopicInfo = result.ResultModel
							});
						}
						else
							return RenderWarningPage(result.Message);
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


				// The verification code is checked before any data access; a failed check yields
				// the warning page.
				if (new ValidateCodeUtil().CheckCode(vc)) {
					using (BLLMessage bll = new BLLMessage()) {
						// An empty topic Guid means a new topic; any other value is an edit and is
						// rechecked for ownership and edit window here, because the posted form
						// can carry any id.
						if (p.TopicInfo.Guid == Guid.Empty) {
							var result = bll.InsertTopic(p.TopicInfo.ClassGuid, p.TopicInfo.Topic, p.TopicInfo.Content, p.TopicInfo.GoldsPrice, p.TopicInfo.PointsPrice, this.LoginUser.Guid);
							if (result.IsSuccess)
								return RenderSuccessPage(result.Message);
							else
								return RenderWarningPage(result.Message);
						}
						else {
							var result = bll.GetTopic(p.TopicInfo.Guid, null);
							if (result.IsSuccess) {
								//修改时限
								int edtHours = this.Cfg.GetInt(SettingConfigValue.EditTimeHours);
								if (result.ResultModel.UserGuid != this.LoginUser.Guid || result.ResultModel.PostTime.AddHours(edtHours) < DateTime.Now) {
									//不属于此被户或已超过修改时限
									return RenderWarningPage("此信息不属于您或已超过修改时限（" + edtHours + " 小时内可修改）");

								}

								var updateResult = bll.UpdateTopic(p.TopicInfo.Guid, p.TopicInfo.Topic, p.TopicInfo.Content, p.TopicInfo.GoldsPrice, p.TopicInfo.PointsPrice, this.LoginUser.Guid);
								// A successful edit links back to the edit page for the same
								// topic.
								if (updateResult.IsSuccess)
									return RenderSuccessPage(updateResult.Message, this.Paths.UserTopicPost(p.TopicInfo.Guid));
								else
									return RenderWarningPage(updateResult.Message);

							}
							else
								return RenderWarningPage(result.Message);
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
				using (BLLMessage bll = new BLLMessage()) {
					// Purchase takes the topic id and the buyer's id, and the message from
					// BLLMessage is shown on either outcome.
					var result = bll.Buy(new Guid(guid), this.LoginUser.Guid);
					if (result.IsSuccess)
						return RenderSuccessPage(result.Message);
					else
						return RenderWarningPage(result.Message);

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
					using (BLLMessage bll = new BLLMessage()) {
						// par is the topic id for the review; this action and the JSON one differ
						// only in how they report the result.
						var result = bll.InsertReview(new Guid(par), content, this.LoginUser.Guid);
						if (result.IsSuccess)
							return RenderSuccessPage(result.Message);
						else
							return RenderWarningPage(result.Message);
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
					// The JSON variant returns an object with Message and IsSuccess instead of
					// rendering a page.
					return Json(new { Message = string.Format("您在 {0} 后才可提交评论", this.LoginUser.PostEnableTime), IsSuccess = false });
				}


				if (new ValidateCodeUtil().CheckCode(vc)) {
					using (BLLMessage bll = new BLLMessage()) {
						var result = bll.InsertReview(new Guid(topicGuid), content, this.LoginUser.Guid);
						if (result.IsSuccess)
							return Json(new { Message = result.Message, IsSuccess = true });
						else
							return Json(new { Message = result.Message, IsSuccess = false });
					}
				}
				else
					return Json(new { Message = "请输入验证码", IsSuccess = false });
			} catch (Exception x) {
				// Exceptions here also become a JSON failure carrying the exception message rather
				// than the error page.
				return Json(new { Message = x.Message, IsSuccess = false });
			}
		}


	}

}
