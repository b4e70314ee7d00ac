/*
 * Runs one eye's vision test as two nested loops. At each level, random directions are shown and
 * Examine tallies the user's answers until it reports Success or Failure. GetNextLevel then moves
 * the level up or down, and settles the final level once the movement reverses or a limit is
 * reached. InitEyeVisionLevel must run before the level loop, and GetFinalLevel reads the settled
 * level.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using iep_app.Utils;

namespace iep_app.Pages {
	// EyeChecking.cs 的逻辑实现
	class EyeChecking {
		// Eye 对象 - 右眼或者左眼
		internal Eye eye;

		// 当前检测到的方向
		EDirection current_direction;
		// 当前的错误计数
		int error_sum;
		// 当前连续正确次数
		int continuous_right_sum;
		// 当前上一次检测结果
		bool? last_result;

		// 查询当前方向
		internal EDirection GetDirection() {
			return current_direction;
		}

		// 随机产生下一个方向
		readonly Random random = new Random();

		internal EDirection GetNextDirection() {

			// Next() is non-negative, so the remainder is always 0 to 3 and one of the four cases
			// always sets the direction.
			switch (random.Next() % 4) {
				case 0:
					current_direction = EDirection.Up;
					break;
				case 1:
					current_direction = EDirection.Down;
					break;
				case 2:
					current_direction = EDirection.Left;
					break;
				case 3:
					current_direction = EDirection.Right;
					break;
			}

			return current_direction;
		}

		// 初始化一轮方向验证
		internal void InitEyeCheckCycle() {
			error_sum = 0;
			continuous_right_sum = 0;
			last_result = null;
		}

		// 检查完成结果
		internal EResult Examine(bool is_same) {

			// A correct answer extends the streak only if the previous answer was also correct;
			// after a wrong answer or at cycle start the streak restarts at 1.
			if (is_same) {
				if (last_result == true) {
					continuous_right_sum++;
				} else {
					continuous_right_sum = 1;
				}
			} else {
				continuous_right_sum = 0;
				error_sum++;
			}

			last_result = is_same;

			// Errors need not be consecutive: wrong, right, right, right gives Success with one
			// error, while four wrong answers in any order give Failure unless a three-answer
			// streak comes first.
			if (error_sum >= 4) {
				error_sum = 0;
				continuous_right_sum = 0;
				last_result = null;

				return EResult.Failure;
			}

			if (continuous_right_sum >= 3) {
				error_sum = 0;
				continuous_right_sum = 0;
				last_result = null;

				return EResult.Success;
			}

			return EResult.Unknown;
		}

		// 轮询过程没有通过时调用 - 直接给出检测失败的结论
		internal EResult ExamineFailure() {
			error_sum = 0;
			continuous_right_sum = 0;
			last_result = null;

			return EResult.Failure;
		}



		// 当前具体视力值
		EyeVisionResult current_level;
		// 上一次的检测结果
		EResult last_check_result;
		// 最终等级
		EyeVisionResult? final_level;

		// 用于初始化视力检查的过程
		internal void InitEyeVisionLevel(EyeVisionResult start_level) {
			current_level = start_level;
			final_level = null;

			last_check_result = EResult.Unknown;
		}

		// 获得当前的视力值
		internal EyeVisionResult GetLevel() {
			return current_level;
		}

		// 查询下一个视力值
		internal EyeVisionResult? GetNextLevel(EResult result) {
			// 如果成功验证
			if (result == EResult.Success) {
				// 如果上一次验证失败
				if (last_check_result == EResult.Failure) {
					// Fail at L drops to L-1, then success there makes L-1 final.
					last_check_result = EResult.Success;
					final_level = current_level;
					return null;
				}

				// 记录结果
				last_check_result = EResult.Success;

				// Passing the level just before Result_Unknown settles the result at that top
				// level.
				var next_level = current_level + 1;

				// 如果已经是最大值了，记录最终值
				if (next_level == EyeVisionResult.Result_Unknown) {
					final_level = current_level;
					return null;
				}

				// 否则提高一级给用户识别，记录当前级别
				current_level = next_level;
				return current_level;
			}

			// 如果上一次验证的结果是合格的
			else if (result == EResult.Failure) {
				// Success at L raises to L+1, then failing there makes L final.
				if (last_check_result == EResult.Success) {
					last_check_result = EResult.Failure;
					final_level = current_level - 1;
					return null;
				}

				last_check_result = EResult.Failure;
				// No lower level exists, so the result is Result_Min.
				if (current_level == EyeVisionValue.MinStartLevel) {
					final_level = EyeVisionResult.Result_Min;
					return null;
				}


				// 检测未通过，降低一级给用户识别，记录当前级别
				current_level--;
				return current_level;
			}

			// Any other result, such as Unknown, changes no state.
			return EyeVisionResult.Result_Unknown;
		}

		internal EyeVisionResult GetFinalLevel() {
			// Stays Result_Unknown until GetNextLevel settles a level.
			if (final_level == null) return EyeVisionResult.Result_Unknown;
			return (EyeVisionResult)final_level;
		}
	}
}
